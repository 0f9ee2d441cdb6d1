/// <summary>
/// Static helpers that turn counts, durations and dates into display strings.
/// FormatTextValueOutOfMax builds a "value separator max" rich-text string with material tags, and
/// its counts use FormatNumber's culture-grouped "N0" form.
/// </summary>
public static class FormatTextUtils {
    public static string FormatTextValueOutOfMax(int value, int max, string separator, UnityEngine.Material Partial, UnityEngine.Material Full) {
        if (value <= 0) {
            // Zero or negative values print a bare "0" with no material tag.
            return "0" + separator + FormatNumber(max);
        } else if (value < max) {
            // Below max, the value and the separator-plus-max get separate material tags. For
            // example, 3 of 1500 shows "3" in the Partial material and the separator and "1,500"
            // in the Full material, in a culture that groups with commas.
            return "<material=\"" + Partial.name + "\">" + FormatNumber(value) + "</material><material=\"" + Full.name + "\">" + separator + FormatNumber(max) + "</material>";
        } else {
            // At or above max the value is shown as max itself, so 2000 of 1500 reads "1,500", the
            // separator, then "1,500".
            return "<material=\"" + Full.name + "\">" + FormatNumber(max) + separator + FormatNumber(max) + "</material>";
        }
    }

    public static string FormatNumber(int number) {
        return number.ToString("N0");
    }

    public static string FormatTime_HHmmss(double seconds) {
        string timeFormat = "00";
        // Seconds are cut to a whole number first, so 3725.9 gives "01:02:05"; hours do not wrap
        // at 24.
        int sec2 = (int)seconds % 60;
        int mins2 = (int)seconds / 60 % 60;
        int hours = (int)seconds / 3600;

        return hours.ToString(timeFormat) + ":" + mins2.ToString(timeFormat) + ":" + sec2.ToString(timeFormat);
    }

    public static string FormatTime_HHmm(int minutes) {
        string timeFormat = "00";
        int mins2 = minutes % 60;
        int hours = minutes / 60;

        return hours.ToString(timeFormat) + ":" + mins2.ToString(timeFormat);
    }

    public static string FormatShortDate(System.DateTime Date) {
        return Date.ToString("d");
    }

    public static string FormatTimeHHmm(System.DateTime Date) {
        return Date.ToString("HH:mm");
    }

    public static string FormatDateyyyyMMddHHmmssfffffff(System.DateTime Date) {
        return Date.ToString("yyyyMMddHHmmssfffffff");
    }
}
