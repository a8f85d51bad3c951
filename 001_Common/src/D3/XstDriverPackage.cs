using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using NLog;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.sellano.com/CodecDriver")]
    [XmlRootAttribute("CodecPackage", Namespace = "http://www.sellano.com/CodecDriver", IsNullable = false)]
    public class XstDriverPackage
    {

        
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private XstCodecSeries[] codecSeriesField;

        /// <remarks/>
        [XmlElementAttribute("CodecSeries")]
        public XstCodecSeries[] CodecSeries
        {
            get
            {
                return this.codecSeriesField;
            }
            set
            {
                this.codecSeriesField = value;
            }
        }

        internal void PostConstruct()
        {
            logger.Trace("Driver package {0} started.", LogHelper.LogMethod());
            foreach (XstCodecSeries s in this.codecSeriesField)
            {
                s.PostConstruct(this);
            }
        }

        public static XstDriverPackage FromXml(string xml)
        {
            logger.Trace("Driver package {0} started.", LogHelper.LogMethod());
            StringReader reader = new StringReader(xml);
            XmlSerializer ser = new XmlSerializer(typeof(XstDriverPackage));
            XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            XstDriverPackage pack = (XstDriverPackage)ser.Deserialize(xmlReader);
            return pack;
        }

    }
   
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.sellano.com/CodecDriver")]
    public class XstCodecSeries
    {

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        [XmlIgnore()]
        internal XstDriverPackage Parent;

        private XstConnection defaultConnectionField;

        private XstProbing probingField;

        private XstCodec[] codecField;

        private string idField;

        private string descriptionField;

        private string implField;

        /// <remarks/>
        public XstConnection DefaultConnection
        {
            get
            {
                return this.defaultConnectionField;
            }
            set
            {
                this.defaultConnectionField = value;
            }
        }

        /// <remarks/>
        public XstProbing Probing
        {
            get
            {
                return this.probingField;
            }
            set
            {
                this.probingField = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Codec")]
        public XstCodec[] Codec
        {
            get
            {
                return this.codecField;
            }
            set
            {
                this.codecField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string impl
        {
            get
            {
                return this.implField;
            }
            set
            {
                this.implField = value;
            }
        }

        internal void PostConstruct(XstDriverPackage parent)
        {
            logger.Trace("Codec series {0} started.", LogHelper.LogMethod());
            this.Parent = parent;

            foreach (XstCodec codec in this.Codec ?? new XstCodec[0])
            {
                codec.PostConstruct(this);
            }
        }
    }
}
