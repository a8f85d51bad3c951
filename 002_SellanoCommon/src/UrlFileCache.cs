/*
 * Stores text under one folder, one file per URL, and keeps a URL-to-file-name index in cache.xml
 * in the same folder. The constructor loads that index if the file exists. AddFile, RemoveFile and
 * GetFile work through the in-memory index and the files, and WriteIndex must be called for index
 * changes to reach disk. SerializableDictionary supplies the index's XML format, and its ReadXml
 * and WriteXml must agree on the cache/item/key/value element layout.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Sellano.Common
{
    /// <summary>
    /// Class used for working with the local
    /// file cache and index of those files
    /// </summary>
    public class UrlFileCache : IDisposable
    {
        /// <summary>
        /// File index
        /// </summary>
        private SerializableDictionary<string, string> _indexDict;
        private string _initialFolder;

        public UrlFileCache(string initialFolder)
        {
            _indexDict = new SerializableDictionary<string, string>();
            _initialFolder = initialFolder;

            var cacheFile = initialFolder + "//cache.xml";
            if (File.Exists(cacheFile))
            {
                using (var reader = XmlReader.Create(cacheFile))
                {
                    try
                    {
                        // An index that fails to parse, or that holds the same URL twice, makes
                        // the constructor throw.
                        _indexDict.ReadXml(reader);
                    }
                    catch (Exception ex)
                    {
                       throw ex; 
                    }
                }
            }
        }

        public void AddFile(string url, string data)
        {
            //Parsing name of the file (Remove any slashes)
            var fileName = Path.GetFileName(url);
            fileName = fileName.Replace("//", "");
            //A url keeps its file; a name that is empty or another url's gets a unique prefix
            string indexedName;
            if (_indexDict.TryGetValue(url, out indexedName))
                fileName = indexedName;
            else if (fileName.Length == 0 || _indexDict.Values.Contains(fileName))
                fileName = Guid.NewGuid().ToString("N") + fileName;
            // File.WriteAllText replaces any existing file. The index entry is added or updated
            // only after the write succeeds, and it stays in memory until WriteIndex.
            var saveFile = _initialFolder + "//" + fileName;

            //Saving the cached file in Initial Folder :)
            File.WriteAllText(saveFile, data);

            //Adding or updating the index of the cached file
            if (_indexDict.Keys.Contains(url))
                _indexDict[url] = fileName;
            else
                _indexDict.Add(url, fileName);
        }


        /// <summary>
        /// Deletes the cached file if it exists and drops the entry; URLs that are not indexed are
        /// ignored.
        /// </summary>
        public void RemoveFile(string url)
        {
            string fileName = "";

            if (_indexDict.Keys.Contains(url))
            {
                _indexDict.TryGetValue(url, out fileName);

                if (!string.IsNullOrEmpty(fileName))
                {
                    var fileToDelete = _initialFolder + "//" + fileName;
                    if (File.Exists(fileToDelete))
                        File.Delete(fileToDelete);

                    _indexDict.Remove(url);
                }
            }
        }

        public bool ContainsUrl(string url)
        {
            return _indexDict.ContainsKey(url);
        }

        /// <summary>
        /// Returns null when the URL is not indexed, maps to an empty name, or has no file on disk;
        /// otherwise returns the whole file as text.
        /// </summary>
        public string GetFile(string url)
        {
           string fileName = "";

            if (!ContainsUrl(url))
                return null;

            _indexDict.TryGetValue(url, out fileName);

            if (string.IsNullOrEmpty(fileName))
                return null;

            var filePath = _initialFolder + "//" + fileName;
            if(!File.Exists(filePath))
                return null;

            using (var file = new StreamReader(filePath))
            {
                if (file == null)
                    return null;

                var data = file.ReadToEnd();

                return data;
            }
        }

        /// <summary>
        /// Overwrites cache.xml with the full in-memory index; WriteXml closes the writer after the
        /// root element.
        /// </summary>
        public void WriteIndex()
        {
            try
            {
                var filePath = _initialFolder + "//cache.xml";

                var settings = new XmlWriterSettings
                {
                    ConformanceLevel = ConformanceLevel.Auto,
                };

                //Serialize Dictionary into Index File
                var writer = XmlWriter.Create(filePath,settings);
                
                _indexDict.WriteXml(writer);
                writer.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            } 
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The XML holds a cache element with one item per entry, and each item wraps a key element and
    /// a value element serialized with XmlSerializer.
    /// </summary>
    [XmlRootAttribute("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader before or on the cache element, and an empty root returns at once
        /// with no entries. Each item is read key first, then value, and Add throws on a repeated
        /// key.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Checked before Read, since Read moves past the element whose emptiness is being
            // reported.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;
            if (reader.MoveToContent() == XmlNodeType.Element && reader.IsEmptyElement)
                return;

            reader.ReadStartElement("cache");

            // Loops until the closing cache tag, and MoveToContent skips whitespace between items.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                Add(key, value);

                reader.ReadEndElement();
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            
            //Writes the XML file data
            writer.WriteStartElement("cache");
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.Close();
        }
    }

}
