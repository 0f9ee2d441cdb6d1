// Stand-in for CLZF2, an outside LZF compressor (used for save files) that is not here. It hands on to
// System.IO.Compression's Deflate, so a compressed save decompresses to the same bytes (the format differs
// from LZF; saves from the original game are not read).
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
    public static byte[] Compress(byte[] inputBytes)
    {
        using (var output = new MemoryStream())
        {
            using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
                deflate.Write(inputBytes, 0, inputBytes.Length);
            return output.ToArray();
        }
    }

    public static byte[] Decompress(byte[] inputBytes)
    {
        using (var input = new MemoryStream(inputBytes))
        using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
        using (var output = new MemoryStream())
        {
            deflate.CopyTo(output);
            return output.ToArray();
        }
    }
}
