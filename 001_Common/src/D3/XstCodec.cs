using NLog;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Text;
using Sellano.Common;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace Sellano.Codec.D3
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.sellano.com/CodecDriver")]
    public class XstCodec : XstBase, IXstCodec
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public XstCodecSeries Parent;

        private XstAssert[] assertField;

        private string[] capabilityField;

        private XstCommandChannel[] commandChannelField;

        private XstFeedbackChannel feedbackChannelField;

        private XstTransformer[] transformerField;

        private XstNormalizer[] normalizerField;

        private XstListener[] listenerField;

        private string qualificationField;

        private string descriptionField;

        public void PostConstruct(XstCodecSeries parent)
        {
            logger.Trace("{0} started. Parameters: parent: (empty - {1})", LogHelper.LogMethod(), parent == null);
            
            Parent = parent;

            if(CommandChannel != null)
            foreach (var cc in CommandChannel)
            {
                cc.PostConstruct(this);
            }

            if (FeedbackChannel != null)
            {
                FeedbackChannel.PostConstruct(this);
            }

            if (Transformer != null)
            foreach (var trans in Transformer)
            {
                trans.PostConstruct(this);
            }
        }


        public string CreateHashCode()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            
            string serialized = SerializeObject(this);
            string hashCode= ComputeMd5Hash(serialized);

            return hashCode;
        }

        public XstCommandChannelProtocol GetDefaultConnectionProtocol()
        {
            if (Parent.DefaultConnection.protocolSpecified == false)
                return (XstCommandChannelProtocol.ssh);

            return (XstCommandChannelProtocol)Parent.DefaultConnection.protocol;
        }

        public string SerializeObject(XstCodec codec) 
        {
            logger.Trace("{0} started. Parameters: codec: (empty - {1})", LogHelper.LogMethod(), codec == null);
            
            XmlSerializer xsSubmit = new XmlSerializer(codec.GetType());

            using (var sww = new StringWriter())
            {
                xsSubmit.Serialize(sww, codec);
                return sww.ToString();
            }
        }

        private string ComputeMd5Hash(string input) 
        {
            logger.Trace("{0} started. Parameters: input: (empty - {1})", LogHelper.LogMethod(), string.IsNullOrEmpty(input));
            
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = MD5.Create().ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            string res = sb.ToString();

            return res;
        }

        public XstCommand FindCommand(string cmd)
        {
            return FindCommand(cmd, GetDefaultConnectionProtocol());
        }

        public XstCommand FindCommand(string cmd, XstCommandChannelProtocol connectionProtocol)
        {
            logger.Trace("{0} started. Parameters: cmd: ({1}) connectionProtocol: ({2})", LogHelper.LogMethod(), cmd, connectionProtocol);
            
            XstCommand targetCmd = null;

            var cc = CommandChannel.SingleOrDefault(c => c.protocol == connectionProtocol);
            if (cc == null)
            {
                logger.Debug("Unable to find command channel: {0}", connectionProtocol.ToString());
            }
            else
            {
                XstCommand tempCmd = cc.FindCommand(cmd);
                if (tempCmd != null)
                {
                    targetCmd = tempCmd;
                }
                else
                {
                    logger.Debug("Unable to find command: {0}", cmd);
                }
            }

            return targetCmd;

        }

        internal XstTransformer FindTransformer(string trans)
        {
            logger.Trace("{0} started. Parameters: trans: ({1})", LogHelper.LogMethod(), trans);
            
            foreach (var tr in Transformer)
            {
                if (tr.id.Equals(trans))
                {
                    return (tr);
                }
            }

            logger.Warn("Unable to find transformer: {0}", trans);
            return (null);
        }

        internal XstListener FindListener(string listenerStr)
        {
            logger.Trace("{0} started. Parameters: listenerStr: ({1})", LogHelper.LogMethod(), listenerStr);
            
            XstListener listener = null;
            if (Listener != null)
                foreach (var _listener in Listener)
                {
                    if (_listener.id.Equals(listenerStr))
                    {
                        return (_listener);
                    }
                }

            if (listener == null)
                logger.Warn("Unable to find listener: {0}", listenerStr); 

            return (listener);
        }

        public XstCodec MergeDriver(XstCodec secondary)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            
            MergeWith(this, secondary);
            return this;
        }

        internal void MergeWith<T>(T primary, T secondary)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            
            var fields = primary.GetType().GetProperties();
            foreach (var field in fields)
            {
                object primaryValue;
                object secondaryValue;
                try
                {
                    primaryValue = field.GetGetMethod().Invoke(primary, null);
                    secondaryValue = field.GetGetMethod().Invoke(secondary, null);
                }
                catch
                {
                    continue;
                }

                if (secondaryValue == null) //no need - nothing to add
                {
                    continue;
                }

                if (primaryValue == null || (field.PropertyType.IsValueType && (primaryValue.Equals(Activator.CreateInstance(field.PropertyType))))) //merge null or default prop
                {
                    //overwrite one
                    field.GetSetMethod().Invoke(primary, new object[] { secondaryValue });
                    continue;
                }

                if (field.PropertyType.IsArray && primaryValue != secondaryValue) //array is same? no need for merge
                {
                    if (primaryValue is XstAssert[])
                    {
                        var arr = MergeArray(primaryValue, secondaryValue, "key", "value", true);
                        var newArr = new XstAssert[arr.Length];
                        Array.Copy(arr, newArr, arr.Length);
                        field.GetSetMethod().Invoke(primary, new object[] { newArr });
                    }
                    else if (primaryValue is XstCommand[])
                    {
                        var arr = MergeArray(primaryValue, secondaryValue, "cmd", "Message", true);
                        var newArr = new XstCommand[arr.Length];
                        Array.Copy(arr, newArr, arr.Length);
                        field.GetSetMethod().Invoke(primary, new object[] { newArr });
                    }
                    else if (primaryValue is XstQualifier[])
                    {
                        var arr = MergeArrayUsingProperty(primaryValue, secondaryValue, "match");
                        var newArr = new XstQualifier[arr.Length];
                        Array.Copy(arr, newArr, arr.Length);
                        field.GetSetMethod().Invoke(primary, new object[] { newArr });
                    }
                    else if (primaryValue is XstTransformer[])
                    {
                        var arr = MergeArrayUsingProperty(primaryValue, secondaryValue, "id");
                        var newArr = new XstTransformer[arr.Length];
                        Array.Copy(arr, newArr, arr.Length);
                        field.GetSetMethod().Invoke(primary, new object[] { newArr });
                    }
                    else if (primaryValue is XstNormalizer[])
                    {
                        var arr = MergeArrayUsingProperty(primaryValue, secondaryValue, "id");
                        var newArr = new XstNormalizer[arr.Length];
                        Array.Copy(arr, newArr, arr.Length);
                        field.GetSetMethod().Invoke(primary, new object[] { newArr });
                    }
                    else if (primaryValue is XstListener[])
                    {
                        var arr = MergeArrayUsingProperty(primaryValue, secondaryValue, "id");
                        var newArr = new XstListener[arr.Length];
                        Array.Copy(arr, newArr, arr.Length);
                        field.GetSetMethod().Invoke(primary, new object[] { newArr });
                    }
                    else if (primaryValue is XstCommandChannel[])
                    {
                        XstCommandChannel[] primaryCC = primaryValue as XstCommandChannel[] ?? new XstCommandChannel[] { };
                        XstCommandChannel[] secondaryCC = secondaryValue as XstCommandChannel[] ?? new XstCommandChannel[] { };
                        Dictionary<XstCommandChannelProtocol, List<XstCommandChannel>> merged = new Dictionary<XstCommandChannelProtocol,List<XstCommandChannel>>();
                        foreach (var _cc in primaryCC.Union(secondaryCC))
                        {
                            var prot = _cc.protocol;
                            if (merged.ContainsKey(prot))
                            {
                                merged[prot].Add(_cc);
                            }
                            else
                            {
                                merged.Add(prot, new List<XstCommandChannel> { _cc });
                            }
                        }
                        foreach (var mergedCC in merged)
                        {
                            for (int i = 0; i < mergedCC.Value.Count-1; i++)
                            {
                                MergeWith(mergedCC.Value[i], mergedCC.Value[i + 1]);
                            }
                        }
                        // one merged channel per protocol; a channel that only the secondary has is copied in
                        field.GetSetMethod().Invoke(primary, new object[] { merged.Values.Select(cc => primaryCC.Contains(cc[0]) ? cc[0] : DeepClone(cc[0])).ToArray() });
                    }
                    else if ( primaryValue is string[] && field.Name == "Capability")
                    {
                        var arr = (((string[])primaryValue).Concat(
                        (string[])secondaryValue)).ToArray();
                        arr = arr.Distinct().ToArray();
                        field.GetSetMethod().Invoke(primary, new object[] { arr });
                    }
                    else if (field.Name == "Init")
                    {
                        field.GetSetMethod().Invoke(primary, new object[] { secondaryValue });
                    }
                    else if (field.Name == "TearDown")
                    {
                        field.GetSetMethod().Invoke(primary, new object[] { secondaryValue });
                    }
                    else
                    {
                        string err = String.Format("Error deriving codec: can not merge arrays {0}", field.Name);
                        logger.Error(err);
                        throw new Exception(err);
                    }
                    continue;
                }

                if (primaryValue == secondaryValue) //leave as is
                {
                    continue;
                }

                if (primaryValue is XstCommandChannelInit) //overwrite whole channel init
                {
                    field.GetSetMethod().Invoke(primary, new object[] { secondaryValue });
                    continue;
                }

                if (primaryValue is XstConnection || field.Name=="id" || field.Name=="description") //keep primary
                {
                    continue;
                }

                if (field.PropertyType == typeof(string) || field.PropertyType.IsPrimitive)
                {
                    continue;
                }

                MergeWith(primaryValue, secondaryValue);
            }
        }

        internal object[] MergeArray<T>(T primary, T secondary, string propKey, string valueKey, bool bOverwritePrimary = false)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            
            var arr = ((IEnumerable<object>)primary).Cast<object>().ToList();
            foreach (var second in (IEnumerable<object>)secondary) 
            {
                var keyProperty = second.GetType().GetProperty(propKey);
                var secondKey = keyProperty.GetGetMethod().Invoke(second, null);
                bool exist = false;
                foreach (var loPri in (IEnumerable<object>)primary) 
                {
                    try
                    {

                        var cmdProperty = loPri.GetType().GetProperty(propKey);

                        var lomNm = cmdProperty.GetGetMethod().Invoke(loPri, null);
                        if (lomNm.Equals(secondKey))
                        {
                            if (bOverwritePrimary)
                            {
                                var setVal = loPri.GetType().GetProperty(valueKey);
                                var getVal = second.GetType().GetProperty(valueKey);
                                var val = getVal.GetGetMethod().Invoke(second, null);
                                setVal.GetSetMethod().Invoke(loPri, new object[] { val });
                            }
                            exist = true;
                            continue;
                        }
                    }
                    catch
                    {
                        // a primary element without the key matches nothing; an earlier match stands
                    }
                }
                if (!exist)
                {
                    arr.Add(second);
                }
               
            }
            return arr.ToArray();
        }

        internal object[] MergeArrayUsingProperty<T>(T primary, T secondary, string propKey)
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            
            var arr = ((IEnumerable<object>)primary).Cast<object>().ToList();
            foreach (var second in (IEnumerable<object>)secondary)
            {
                var keyProperty = second.GetType().GetProperty(propKey);
                var secondKey = keyProperty.GetGetMethod().Invoke(second, null);
                bool exist = false;
                foreach (var loPri in (IEnumerable<object>)primary)
                {
                    try
                    {
                        var cmdProperty = loPri.GetType().GetProperty(propKey);

                        var lomNm = cmdProperty.GetGetMethod().Invoke(loPri, null);
                        if (lomNm.Equals(secondKey))
                        {
                            var ind = arr.IndexOf(loPri);
                            arr.RemoveAt(ind);
                            arr.Insert(ind, second);
                            exist = true;
                            continue;
                        }
                    }
                    catch
                    {
                        // a primary element without the key matches nothing; an earlier match stands
                    }
                }
                if (!exist)
                {
                    arr.Add(second);
                }
            }
            return arr.ToArray();
        }

        public XstCodec Clone()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            return DeepClone(this);
        }

        public static T DeepClone<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {

                var formatter = new BinaryFormatter();

                formatter.Serialize(ms, obj);

                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }



        [System.Xml.Serialization.XmlElementAttribute("Assert")]
        public XstAssert[] Assert
        {
            get
            {
                return this.assertField;
            }
            set
            {
                this.assertField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Capability")]
        public string[] Capability
        {
            get
            {
                return this.capabilityField;
            }
            set
            {
                this.capabilityField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("CommandChannel")]
        public XstCommandChannel[] CommandChannel
        {
            get
            {
                return this.commandChannelField;
            }
            set
            {
                this.commandChannelField = value;
            }
        }

        public XstFeedbackChannel FeedbackChannel
        {
            get
            {
                return this.feedbackChannelField;
            }
            set
            {
                this.feedbackChannelField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Transformer")]
        public XstTransformer[] Transformer
        {
            get
            {
                return this.transformerField;
            }
            set
            {
                this.transformerField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Normalizer")]
        public XstNormalizer[] Normalizer
        {
            get
            {
                return this.normalizerField;
            }
            set
            {
                this.normalizerField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Listener")]
        public XstListener[] Listener
        {
            get
            {
                return this.listenerField;
            }
            set
            {
                this.listenerField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string qualification
        {
            get
            {
                return this.qualificationField;
            }
            set
            {
                this.qualificationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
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
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.sellano.com/CodecDriver")]
    public class XstCommandChannel
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        internal XstCodec Parent;

        private XstConnection connectionField;

        private XstCommandChannelInit initField;

        private XstMessage[] tearDownField;

        private XstCommand[] itemsField;

        private XstCommandChannelProtocol protocolField;

        internal void PostConstruct(XstCodec parent)
        {
            logger.Trace("Command channel {0} started.", LogHelper.LogMethod());
            
            Parent = parent;

            if (this.Items != null)
                foreach (var i in this.Items)
                    if (i.Message != null)
                        foreach ( var m in i.Message)
                            if (m.Qualifier != null)
                            foreach (var q in m.Qualifier)
                            {
                                q.PostConstruct(parent);
                            }
        }

        internal XstCommand FindCommand(string cmd)
        {
            logger.Trace("{0} started. Parameters: cmd: ({1})", LogHelper.LogMethod(), cmd);
            
            foreach (var c in Items)
            {
                if (c.cmd == cmd)
                {
                    c.Parent = this;
                    return (c);
                }
            }

            return (null);        
        }

        public XstConnection Connection
        {
            get
            {
                return this.connectionField;
            }
            set
            {
                this.connectionField = value;
            }
        }

        public XstCommandChannelInit Init
        {
            get
            {
                return this.initField;
            }
            set
            {
                this.initField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Message", IsNullable = false)]
        public XstMessage[] TearDown
        {
            get
            {
                return this.tearDownField;
            }
            set
            {
                this.tearDownField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Command")]
        public XstCommand[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public XstCommandChannelProtocol protocol
        {
            get
            {
                return this.protocolField;
            }
            set
            {
                this.protocolField = value;
            }
        }
     }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.sellano.com/CodecDriver")]
    public class XstFeedbackChannel
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        internal XstCodec Parent;

        private XstConnection connectionField;

        private XstMessage[] initField;

        private XstMessage[] tearDownField;
        
        private XstQualifier[] qualifierField;

        internal void PostConstruct(XstCodec parent)
        {
            logger.Trace("Feedback channel {0} started.", LogHelper.LogMethod());
            
            Parent = parent;

            if (this.Qualifier != null)
                foreach (var q in this.Qualifier)
                {
                    q.PostConstruct(parent);
                }
        }

        public XstConnection Connection
        {
            get
            {
                return this.connectionField;
            }
            set
            {
                this.connectionField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Message", IsNullable = false)]
        public XstMessage[] Init
        {
            get
            {
                return this.initField;
            }
            set
            {
                this.initField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Message", IsNullable = false)]
        public XstMessage[] TearDown
        {
            get
            {
                return this.tearDownField;
            }
            set
            {
                this.tearDownField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Qualifier")]
        public XstQualifier[] Qualifier
        {
            get
            {
                return this.qualifierField;
            }
            set
            {
                this.qualifierField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.sellano.com/CodecDriver")]
    public class XstConnection : XstBase
    {
        private XstConnectionProtocol protocolField;

        private bool protocolFieldSpecified;

        private string portField;

        private int timeoutField;

        private bool timeoutFieldSpecified;

        private string feedbackSplitField;

        private XstResponseType responseTypeField;

        private bool responseTypeFieldSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public XstConnectionProtocol protocol
        {
            get
            {
                return this.protocolField;
            }
            set
            {
                this.protocolField = value;
            }
        }


        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool protocolSpecified
        {
            get
            {
                return this.protocolFieldSpecified;
            }
            set
            {
                this.protocolFieldSpecified = value;
            }
        }


        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string port
        {
            get
            {
                return this.portField;
            }
            set
            {
                this.portField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int timeout
        {
            get
            {
                return this.timeoutField;
            }
            set
            {
                this.timeoutField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool timeoutSpecified
        {
            get
            {
                return this.timeoutFieldSpecified;
            }
            set
            {
                this.timeoutFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string feedbackSplit
        {
            get
            {
                return this.feedbackSplitField;
            }
            set
            {
                this.feedbackSplitField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public XstResponseType responseType
        {
            get
            {
                return this.responseTypeField;
            }
            set
            {
                this.responseTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool responseTypeSpecified
        {
            get
            {
                return this.responseTypeFieldSpecified;
            }
            set
            {
                this.responseTypeFieldSpecified = value;
            }
        }
    }
}
