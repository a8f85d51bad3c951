namespace Sellano.Codec.D3 {
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using Sellano.Common;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.example/CodecDriver")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class XstListener {
        
        private XstMessage[] itemsField;
        
        private string idField;
        
        private string conditionField;
        
        private string implField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Message")]
        public XstMessage[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string condition {
            get {
                return this.conditionField;
            }
            set {
                this.conditionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string impl {
            get {
                return this.implField;
            }
            set {
                this.implField = value;
            }
        }

        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <remarks/>
        public void Execute(Context ctx)
        {
            _logger.Trace("Listener {0} started.", LogHelper.LogMethod());
            _logger.Trace("listener: {0}", id);
            if (Items != null)
            {
                foreach (XstMessage msg in Items)
                {
                    if (msg == null) continue;
                    var cmd = msg;
                    if (cmd.EvaluateCondition(ctx))
                    {
                        cmd.Execute(ctx, true);
                    }
                }
            }
        }

    }
}
