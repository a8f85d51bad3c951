/*
 * Builds an XML document straight into gzip-compressed bytes held in memory. The constructor opens
 * the root element. Callers write through XmlWriter or Append, then call Close once: it ends the
 * root, closes the writer, buffer and gzip stream in that order, and returns the bytes. Close also
 * reads the uncompressed size from the gzip trailer for TotalLength.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Sellano.Common
{
    public class ZipDocumentWriter : IDisposable
    {
        private readonly MemoryStream _memoryStream;
        private readonly GZipStream _zipStream;
        private readonly BufferedStream _bufferedStream;
        private readonly XmlWriter _xmlWriter;
        private long _length;

        public ZipDocumentWriter(string rootName)
        {
            _memoryStream = new MemoryStream();
            _zipStream = new GZipStream(_memoryStream, CompressionMode.Compress);
            _bufferedStream = new BufferedStream(_zipStream, 65536);

            // With CloseOutput false, closing the XML writer leaves the buffer open, so Close
            // shuts each stream itself in order.
            _xmlWriter = XmlWriter.Create(_bufferedStream, new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                CloseOutput = false,
                Encoding = new UTF8Encoding(false)
            });

            _xmlWriter.WriteStartDocument(true);
            _xmlWriter.WriteStartElement(rootName);
        }

        public XmlWriter XmlWriter
        {
            get { return _xmlWriter; }
        }

        public byte[] Close()
        {
            _xmlWriter.WriteEndElement();
            _xmlWriter.WriteEndDocument();
            _xmlWriter.Close();

            _bufferedStream.Close();
            // Closing the gzip stream writes its final block and trailer; ToArray still works on
            // the closed MemoryStream.
            _zipStream.Close();

            var bytes = _memoryStream.ToArray();
            // After checking the gzip magic bytes and deflate method, the last four trailer bytes
            // give the uncompressed size modulo 2^32.
            if (bytes[0] == 0x1F && bytes[1] == 0x8B && bytes[2] == 0x08)
            {
                var sizeBytes = new byte[4];
                Array.Copy(bytes, bytes.Length - 4, sizeBytes, 0, 4);
                _length = BitConverter.ToInt32(sizeBytes, 0);
            }

            return bytes;
        }

        public void Append(XmlElement element)
        {
            element.WriteTo(XmlWriter);
        }

        public void Dispose()
        {
            _bufferedStream.Dispose();
            _zipStream.Dispose();
            _memoryStream.Dispose();
        }

        public long TotalLength()
        {
            return _length;   
        }
    }
}
