namespace Sellano.Codec.D3 {
    using System;
    using System.CodeDom.Compiler;
    using System.Reflection;
    using System.Xml.Serialization;
    using Newtonsoft.Json.Linq;
    using Sellano.Common;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.example/CodecDriver")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class XstMapping {
        
        private string tgtField;
        
        private string exprField;
        
        private string normalizerField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string tgt {
            get {
                return this.tgtField;
            }
            set {
                this.tgtField = value;
            }
        }

        /// <remarks/>
        public string TargetField {
            get {
                return tgt;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string expr {
            get {
                return this.exprField;
            }
            set {
                this.exprField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string normalizer {
            get { return this.normalizerField; }
            set { this.normalizerField = value; }
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <remarks/>
        public object Execute(Context ctx, object targetObj)
        {
            logger.Trace("Mapping. {0} started. Parameters: "
                                 + "ctx: (empty - {1}), targetObj: (empty - {2})",
                                 LogHelper.LogMethod(), ctx == null, targetObj == null);

            try
            {
                object src = null;

                TransformContext transContext = (TransformContext)ctx;
                if (transContext.IsNestedTransform() && (expr == "${}"))
                {
                    targetObj = transContext.prevContext.currentObject;
                    src = transContext.currentObject;
                }
                else
                {
                    src = Sellano.Common.Expression.ExpressionUtil.Eval(ctx, expr);

                }

                if (src is string && string.IsNullOrEmpty(src as string))
                {
                    return null;
                }
                
                //with normalizer
                if (!string.IsNullOrEmpty(normalizer))
                {
                    try
                    {
                        if (ctx.normalizerTable.ContainsKey(normalizer))
                        {
                            ID3Normalizer normalizeProcess = null;
                            ctx.normalizerTable.TryGetValue(normalizer, out normalizeProcess);
                            if (src is string)
                                src = Convert.ToInt32(src);
                            if (normalizeProcess != null)
                                src = normalizeProcess.ToNormalized(src);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error executing normalizer: {0} - {1}.", normalizer, e.Message);
                    }
                }
                if (targetObj is string || targetObj is int)
                {
                    return src;
                }
                if (targetObj is bool)
                {
                    return Convert.ToBoolean(src);
                }
                else if (targetObj is JObject)
                {                   
                    var jsonTargetObj = targetObj as JObject;
                    jsonTargetObj[tgt] = JToken.FromObject(src);
                    return targetObj;
                }
                else
                {
                    foreach (FieldInfo fi in targetObj.GetType().GetFields())
                    {
                        if (fi.Name == tgt)
                        {
                            if (fi.FieldType.BaseType.Name == "Enum")
                            {
                                var enumValue = Enum.Parse(fi.FieldType, (string)src, true);
                                fi.SetValue(targetObj, enumValue);
                            }
                            else if (fi.FieldType.Name == "Double")
                            {
                                fi.SetValue(targetObj, Convert.ToDouble(src));
                            }
                            else if (fi.FieldType.Name == "Int32")
                            {
                                fi.SetValue(targetObj, Convert.ToInt32(src));
                            }
                            else if (fi.FieldType.Name == "Boolean")
                            {
                                fi.SetValue(targetObj, Convert.ToBoolean(src));
                            }
                            else if (fi.FieldType.Name == "String")
                            {
                                fi.SetValue(targetObj, src.ToString());
                            }
                            else
                            {
                                fi.SetValue(targetObj, src);
                            }
                            return targetObj;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "D3Mapping exception: error mapping field.");
                return null;
            }

            return targetObj;
        }
        internal object Nomalize(object valueObj)
        {
            logger.Trace ("Mapping. {0} started. Parameters: "
				                     + "ctx: (empty - {1})",
				                     LogHelper.LogMethod(), valueObj == null);


            Type normalizerType = Type.GetType(normalizer);
            if (normalizerType != null)
            {
                var instanceObj = Activator.CreateInstance(normalizerType);
                var method = normalizerType.GetMethod("Convert");
                return method.Invoke(instanceObj, new object[] {valueObj});

            }

            return null;
        }
    }
}
