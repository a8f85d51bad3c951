namespace Sellano.Codec
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// The SNMP OIDs of the codecs, read from the OidDictionary resource
    /// </summary>
    [XmlRoot("OidDictionary")]
    public class OidDictionary
    {
        [XmlElement("Oids")]
        public Oids[] Oids;

        /// <summary>
        /// The XML root must be OidDictionary; XmlSerializer throws InvalidOperationException when
        /// the text does not match.
        /// </summary>
        public static OidDictionary FromXml(string xml)
        {
            var serializer = new XmlSerializer(typeof(OidDictionary));
            using (var reader = new StringReader(xml))
            {
                return (OidDictionary)serializer.Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// The OIDs of one codec; a codec with a baseId also has the OIDs of that codec that it does not name itself
    /// </summary>
    public class Oids
    {
        [XmlAttribute]
        public string codecId;

        [XmlAttribute]
        public string baseId;

        /// <summary>
        /// The Oid elements sit directly inside Oids, with no wrapping element.
        /// </summary>
        [XmlElement("Oid")]
        public Oid[] oid;
    }

    /// <summary>
    /// A command name and the OID it stands for
    /// </summary>
    public class Oid
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public string oid;
    }
}
