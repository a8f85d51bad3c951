/*
 * Copies streams in 64 KB chunks and reads or writes whole files as byte arrays; LoadFile builds
 * on CopyStream.
 */
using System.IO;

namespace Sellano.Common
{
    public class StreamUtil
    {
        private const int BufSize = 0x10000; // 64K

        public static void CopyStream(Stream input, Stream output)
        {
            var buffer = new byte[BufSize];
            while (true)
            {
                // The loop ends only when Read returns 0. A short read is written as it is and
                // reading continues. Neither stream is closed or rewound here.
                var numRead = input.Read(buffer, 0, BufSize);
                if (numRead <= 0)
                {
                    break;
                }

                output.Write(buffer, 0, numRead);
            }
        }

        public static byte[] LoadFile(string file)
        {
            var outputStream = new MemoryStream();
            using (var inputStream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                CopyStream(inputStream, outputStream);
                return outputStream.ToArray();
            }
        }

        public static void SaveFile(string file, byte[] data)
        {
            // FileMode.Create truncates an existing file, so afterwards the file holds exactly
            // data.
            using (var outputStream = new FileStream(file, FileMode.Create))
            {
                outputStream.Write(data, 0, data.Length);
            }
        }
    }
}
