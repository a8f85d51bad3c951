using System;
using System.Net.Sockets;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;
using NLog;

using Sellano.Common;
using Sellano.Common.Expression;

namespace Sellano.Codec.D3 
{
[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlIncludeAttribute(typeof(XstMessage))]
[XmlIncludeAttribute(typeof(XstConnection))]
[XmlIncludeAttribute(typeof(XstMessageCall))]
[XmlIncludeAttribute(typeof(XstCodec))]
[XmlTypeAttribute(Namespace = "http://codecdriver.example/CodecDriver")]
public class XstBase
{
    private string idField;

    private string baseIdField;

    [XmlAttributeAttribute(DataType = "ID")]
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

    [XmlAttributeAttribute(DataType = "IDREF")]
    public string baseId
    {
        get
        {
            return this.baseIdField;
        }

        set
        {
            this.baseIdField = value;
        }
    }
}
}
