/*
 * Gzip compression and decompression between strings, streams, byte arrays and files. Every
 * overload goes through the two stream-to-stream methods, which copy through a GZipStream with
 * StreamUtil.CopyStream.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Sellano.Common
{
	public class ZipUtil
	{
		public static byte[] Zip(string text)
		{
			MemoryStream outputStream = new MemoryStream();
			Zip(text, outputStream);
			return outputStream.ToArray();
		}

		public static void Zip(string text, Stream outputStream)
		{
			// A null string writes nothing, so the byte[] overload returns an empty array instead
			// of gzip data.
			if (text == null)
				return;
			Stream inputStream = new MemoryStream(Encoding.UTF8.GetBytes(text));
			Zip(inputStream, outputStream);
		}

		public static void Zip(Stream inputStream, Stream outputStream)
		{
			// Disposing the GZipStream writes the trailer and closes outputStream; the
			// MemoryStream overloads can still call ToArray afterwards.
			using(var gZipStream = new GZipStream(outputStream, CompressionMode.Compress))
			{
				StreamUtil.CopyStream(inputStream, gZipStream);               
			}
		}

        public static byte[] Zip(Stream inputStream)
		{
            MemoryStream outputStream = new MemoryStream();
            Zip(inputStream, outputStream);
            return outputStream.ToArray();
		}

        public static void UnZip(Stream inputStream, Stream outputStream)
		{
            // Disposing the GZipStream here also closes inputStream.
            using (var gZipStream = new GZipStream(inputStream, CompressionMode.Decompress))
            {
                StreamUtil.CopyStream(gZipStream, outputStream);
            }
		}

		public static byte[] UnZip(byte[] input)
		{
			MemoryStream outputStream = new MemoryStream();
            UnZip(new MemoryStream(input), outputStream);
			return outputStream.ToArray();
		}

        public static void UnzipToFile(byte[] dataBytes, string fileName)
        {
            // FileMode.Create overwrites any existing file.
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                using (MemoryStream srcStream = new MemoryStream(dataBytes))
                {
                    UnZip(srcStream, stream);
                }
            }
        }
	}
}
