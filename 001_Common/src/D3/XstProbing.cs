namespace Sellano.Codec.D3 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.sellano.com/CodecDriver")]
    public class XstProbingTry {
        
        private XstConnection commField;
        
        private XstMessage[] messageField;
        
        public XstConnection Comm {
            get {
                return this.commField;
            }
            set {
                this.commField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Message")]
        public XstMessage[] Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.sellano.com/CodecDriver")]
    public class XstMessageCall : XstMessage {
        
        private string transformerField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string transformer {
            get {
                return this.transformerField;
            }
            set {
                this.transformerField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.sellano.com/CodecDriver")]
    public class XstProbing {
        
        private XstProbingTry tryField;
        
        public XstProbingTry Try {
            get {
                return this.tryField;
            }
            set {
                this.tryField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.sellano.com/CodecDriver")]
    public class XstNormalizer {
        
        private string idField;
        
        private string minField;
        
        private string maxField;
        
        private string lminField;
        
        private string lmaxField;
        
        private string implField;

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string lmin {
            get {
                return this.lminField;
            }
            set {
                this.lminField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string lmax {
            get {
                return this.lmaxField;
            }
            set {
                this.lmaxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string impl {
            get {
                return this.implField;
            }
            set {
                this.implField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sellano.com/CodecDriver")]
    public class XstCommandChannelInit {
        
        private XstMessage[] itemsField;
        
        [System.Xml.Serialization.XmlElementAttribute("Message")]
        public XstMessage[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
}
