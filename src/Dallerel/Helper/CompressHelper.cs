/*
 * Turns text into a compact transport string and back: ZipToBase64 encodes the text as UTF-8,
 * gzips the bytes through CompressionManager and base64-encodes the result, and UnzipFromBase64
 * undoes those steps in reverse order. Only strings made by the same pipeline read back correctly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Dallerel.Helper.HelperClasses
{
    /// <summary>
    /// Text sent zipped between client and server: UTF-8, gzip, then base64.
    /// </summary>
    public static class CompressHelper
    {
        public static string ZipToBase64(string text)
        {
            return Convert.ToBase64String(CompressionManager.Compress(Encoding.UTF8.GetBytes(text)));
        }

        public static string UnzipFromBase64(string base64)
        {
            return Encoding.UTF8.GetString(CompressionManager.Decompress(Convert.FromBase64String(base64)));
        }
    }

    public static class CompressionManager
    {
        public static byte[] Compress(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                // The gzip stream is disposed before ToArray so that it writes its final block and
                // footer into output; reading output any earlier would give truncated data.
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                    gzip.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
