using System;
using System.Text;

/// <summary>
/// The game's small formatting helpers for numbers and strings.
/// </summary>
public static class ExtensionMethods
{
    /// <summary>
    /// Formats a duration in seconds as a digital clock: "mm:ss", or "h:mm:ss" from one hour up.
    /// Fractions of a second are dropped and negative values show as "00:00".
    /// </summary>
    public static string SecondsToDigitime(this double seconds)
    {
        if (double.IsNaN(seconds) || seconds < 0.0)
        {
            seconds = 0.0;
        }
        long total = seconds >= long.MaxValue ? long.MaxValue : (long)Math.Floor(seconds);
        long hours = total / 3600;
        int minutes = (int)(total / 60 % 60);
        int secs = (int)(total % 60);
        if (hours > 0)
        {
            return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
        }
        return string.Format("{0:00}:{1:00}", minutes, secs);
    }

    /// <summary>
    /// Formats a duration in seconds as a digital clock, see SecondsToDigitime(double).
    /// </summary>
    public static string SecondsToDigitime(this float seconds)
    {
        return SecondsToDigitime((double)seconds);
    }

    /// <summary>
    /// Formats a duration in seconds as a digital clock, see SecondsToDigitime(double).
    /// </summary>
    public static string SecondsToDigitime(this int seconds)
    {
        return SecondsToDigitime((double)seconds);
    }

    /// <summary>
    /// Formats a rate that is already per second, e.g. 2.5 gives "2.5/s".
    /// </summary>
    public static string PerSecond(this float value)
    {
        return FormatRate(value) + "/s";
    }

    /// <summary>
    /// Formats a rate that is already per minute, e.g. 12 gives "12/min".
    /// </summary>
    public static string PerMinute(this float value)
    {
        return FormatRate(value) + "/min";
    }

    /// <summary>
    /// Hash of a string, as 8 hexadecimal digits (32-bit FNV-1a of its UTF-8 bytes). The same text
    /// always gives the same hash; the text cannot be had back from it.
    /// </summary>
    public static string ToHash(this string text)
    {
        if (text == null)
        {
            text = string.Empty;
        }
        uint hash = 2166136261;
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        for (int i = 0; i < bytes.Length; i++)
        {
            hash ^= bytes[i];
            hash *= 16777619;
        }
        return hash.ToString("x8");
    }

    static string FormatRate(float value)
    {
        // Whole rates show no decimals and fractional ones at most one, e.g. 12, 0.5, 1.3.
        return value.ToString("0.#");
    }
}
