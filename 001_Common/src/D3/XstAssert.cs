using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;
using NLog;
using Sellano.Common.Expression;
using Sellano.Common;

namespace Sellano.Codec.D3 
{
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://codecdriver.example/CodecDriver")]
    public class XstAssert
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        private string keyField;

        private string valueField;

        private int scopeField;

        private bool scopeFieldSpecified;

        [XmlAttributeAttribute()]
        public string key
        {
            get
            {
                return this.keyField;
            }

            set
            {
                this.keyField = value;
            }
        }

        [XmlAttributeAttribute()]
        public string value
        {
            get
            {
                return this.valueField;
            }

            set
            {
                this.valueField = value;
            }
        }

        [XmlAttributeAttribute()]
        public int scope
        {
            get
            {
                return this.scopeField;
            }

            set
            {
                this.scopeField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool scopeSpecified
        {
            get
            {
                return this.scopeFieldSpecified;
            }

            set
            {
                this.scopeFieldSpecified = value;
            }
        }

        public void Execute(Context ctx)
        {
            logger.Trace("{0} started. Parameters: ctx: (empty - {1})", LogHelper.LogMethod(), (ctx == null));
            ctx.Assert(this.key, this.value, this.scope);
        }
    }
}
