/// <summary>
/// Counts the one bits of an int by summing counts in ever wider fields: bit pairs, then nibbles,
/// bytes, 16-bit halves and the whole word.
/// </summary>
public static class BitOperationsUtils
{
    private static int[] mask = new int[] { 0x55555555, 0x33333333, 0x0F0F0F0F, 0x00FF00FF, 0x0000FFFF };
    private static int[] shift = new int[] { 0x01, 0x02, 0x04, 0x08, 0x10 };

    public static int CountSetBits(int count)
    {
        // Each 2-bit pair now holds its own count: a pair 0b11 becomes 3 - 1 = 0b10.
        int result = count - ((count >> shift[0]) & mask[0]);
        result = ((result >> shift[1]) & mask[1]) + (result & mask[1]);
        result = ((result >> shift[2]) + result) & mask[2];
        result = ((result >> shift[3]) + result) & mask[3];
        result = ((result >> shift[4]) + result) & mask[4];
        return result;
    }
}
