namespace Sellano.Codec.D3 {
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.example/CodecDriver")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class XstError {
        
        private int codeField;
        
        private bool codeFieldSpecified;
        
        private string messageField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool codeSpecified {
            get {
                return this.codeFieldSpecified;
            }
            set {
                this.codeFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }

        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public void Process(Context ctx)
        {
            _logger.Error("Driver error: ({0}) {1}", codeField, this.message);
            //driver error
            ctx.bError = true;
            ctx.errorCode = this.code;
            ctx.errorDescription = this.message;
            throw new Exception(string.Format("Driver error: ({0}) {1}", this.codeField, this.message));
        }

    }
}
