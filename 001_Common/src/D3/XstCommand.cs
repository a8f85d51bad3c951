using System;
using System.Linq;

using System.Collections.Generic;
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
    [XmlTypeAttribute(Namespace = "http://codecdriver.example/CodecDriver")]

    public class XstCommand
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        public XstCommandChannel Parent;

        private XstMessage[] messageField;

        private string cmdField;

        private string transformerField;

        private string normalizerField;

        private string implField;

        [XmlElement("Message")]
        public XstMessage[] Message
        {
            get
            {
                return this.messageField;
            }

            set
            {
                this.messageField = value;
            }
        }

        [XmlAttributeAttribute()]
        public string cmd
        {
            get
            {
                return this.cmdField;
            }

            set
            {
                this.cmdField = value;
            }
        }

        [XmlAttributeAttribute()]
        public string transformer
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

        [XmlAttribute(DataType = "IDREFS")]
        public string normalizer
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

        #region Interface Methods
        public Object Execute(Context ctx, bool bHandleException = true)
        {
            logger.Trace("{0} started. Parameters: ctx: (empty - {1})", LogHelper.LogMethod(), (ctx == null));
            object result = null;
            //Iterate over the messages of the command...

            // Normalize any input that the function may have, and update all the arguments in the ctx
            try
            {
                if (!String.IsNullOrEmpty(this.normalizer))
                {
                    if (ctx.normalizerTable.ContainsKey(this.normalizer))
                    {
                        ID3Normalizer normalizer = null;
                        ctx.normalizerTable.TryGetValue(this.normalizer, out normalizer);
                        if (normalizer != null)
                        {

                            List<String> normalizedArgs = new List<String>();
                            foreach (Object o in ctx.Args)
                            {
                                normalizedArgs.Add(normalizer.ToNative(o).ToString());
                            }
                            ctx.Args = normalizedArgs.ToArray();
                        }
                    }
                    else
                    {
                        logger.Warn("Nonexistant normalizer specified: {0}", this.normalizer);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Error executing normalizer: {0} - {1}.", this.normalizer, e.Message);
            }

            List<Object> multiResult = new List<Object>();

            // If there are no messages - just execute the command, otherwise execute the messages first
            if (Message != null)
            {
                foreach (XstMessage msg in Message)
                {
                    if (msg.EvaluateCondition(ctx))
                    {
                        // This can be interrupted with an Exception
                        result = msg.Execute(ctx, bHandleException);

                        // Take all Objects that came from commands that
                        // returned an array and make it one array.
                        Object[] oArray = result as Object[];
                        if (oArray != null && oArray.Length > 0)
                        {
                            multiResult.AddRange(oArray);
                        }
                    }
                }
            }

            // result is another exception to the 'break on first iteration in command execution' because if
            // there is more than one result from commands in the message loop, set result to the list
            // If there is only one result, that is the end result.
            if (multiResult.Count > 1)
            {
                return multiResult.ToArray();
            }
            return result;
        }

        #endregion
    }
}
