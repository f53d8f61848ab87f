using System.IO;
using System.IO.Compression;
using System.Text;

namespace 摸鱼神器
{
    /// <summary>
    /// Helpers for reply bodies that come back gzip-packed.
    /// </summary>
    public static class SysExt
    {
        /// <summary>
        /// Looks at the first two bytes for the gzip magic number and puts the stream back where it was.
        /// </summary>
        public static bool IsGzip(Stream stream)
        {
            var head = new byte[2];
            int read = stream.Read(head, 0, 2);
            stream.Position -= read;
            return read == 2 && head[0] == 0x1f && head[1] == 0x8b;
        }
        public static string DecompressGzip(Stream stream, Encoding ec)
        {
            using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, ec))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
