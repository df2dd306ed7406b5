/*
 * Extension methods that wrap byte arrays in GZip streams, working wholly in memory: Compress
 * writes GZip-framed output and Decompress reverses it.
 */
using System.IO.Compression;

namespace Zalbelia.Utils;

public static class Compression
{
    public static byte[] Decompress(this byte[] bytes)
    {
        using var compressedStream = new MemoryStream(bytes);
        // A capacity of three times the input is only an initial guess; the stream grows as
        // needed.
        using var resultStream = new MemoryStream(bytes.Length * 3);
        using var uncompressedStream = new GZipStream(compressedStream, CompressionMode.Decompress);
        uncompressedStream.CopyTo(resultStream);
        return resultStream.ToArray();
    }

    public static byte[] Compress(this byte[] bytes)
    {
        using var resultStream = new MemoryStream(bytes.Length);
        // The GZip stream must be disposed before ToArray so its final block and footer get
        // written. MemoryStream.ToArray still works after the GZip stream has closed it.
        using (var compressedStream = new GZipStream(resultStream, CompressionMode.Compress))
        using (var original = new MemoryStream(bytes))
        {
            original.CopyTo(compressedStream);
        }
        return resultStream.ToArray();
    }
}
