namespace Sellano.Codec.D3 {
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using Sellano.Common;
    using Sellano.Common.Expression;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.example/CodecDriver")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class XstTransformer : ID3LineProcessor {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        internal XstCodec Parent;
        
        private object[] itemsField;
        
        private string idField;
        
        private string tgtClassField;
        
        private bool multilineField;
        
        private bool multilineFieldSpecified;
        
        private string implField;
        
        private bool pluralField;
        
        private bool pluralFieldSpecified;
        
        private string splitExprField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Qualifier", typeof(XstQualifier))]
        [System.Xml.Serialization.XmlElementAttribute("Mapping", typeof(XstMapping))]
        public object[] Items {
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
        public string tgtClass {
            get {
                return this.tgtClassField;
            }
            set {
                this.tgtClassField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool multiline {
            get {
                return this.multilineField;
            }
            set {
                this.multilineField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool multilineSpecified {
            get {
                return this.multilineFieldSpecified;
            }
            set {
                this.multilineFieldSpecified = value;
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool plural {
            get {
                return this.pluralField;
            }
            set {
                this.pluralField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool pluralSpecified {
            get {
                return this.pluralFieldSpecified;
            }
            set {
                this.pluralFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string splitExpr {
            get {
                return this.splitExprField;
            }
            set {
                this.splitExprField = value;
            }
        }
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <remarks/>
        public object Process(Context ctx, string input) 
        {
            logger.Trace ("Transformer. {0} started. Parameters: "
                                     + "ctx: (empty - {1}), input: ({1})",
                                     LogHelper.LogMethod(), ctx == null, input);

            if (string.IsNullOrEmpty(input))
            {
                return null;
            }
            logger.Trace("XstTransformer {0}: {1}", id, input);

            TransformContext transContext = (TransformContext)ctx;
            var transformedObjects = transContext.transformObjects;
            var objects = Transform(transContext, input);
            if (objects != null)
            {
                transformedObjects.AddRange(objects);
            }

            if (multiline && objects != null && objects.Count > 0)
            {
                transContext.lastObject = objects[0];
            }
            return transformedObjects;
        }

		internal List<object> Transform(TransformContext tctx, string data) 
        {
            logger.Trace ("Transformer. {0} started. Parameters: "
                                     + "tctx: (empty - {1}), data: ({1})",
                                     LogHelper.LogMethod(), tctx == null, data);

            //instantiate a new object if needed
            List<object> objs = new List<object> ();
            if (tctx.currentObject == null || tctx.splitChange)
            {
                tctx.currentObject = InstantiateTargetObject();
                if (tctx.HasNestedTransformReference())
                {
                    var prevTransformId = tctx.currentTransformMapping.Keys.First();
                    var prevObj = tctx.ResolveParentObjectReference(prevTransformId);
                    if (prevObj != null)
                    {
                        tctx.currentObject = prevObj;
                    }
                }
            }

            //use impl when specified
            if (impl != null && !string.IsNullOrEmpty(impl))
            {
				var obj = InstantiateTargetObject(impl);
                var requiredType = Type.GetType(impl);
                var transformMothod = requiredType.GetMethod("Transform");
                var parameters = new object[] { data, tctx.currentObject };
				objs = (List<object>)transformMothod.Invoke(obj, parameters);
                return objs;
            }

            object targetObj = tctx.currentObject;
            if (targetObj == null)
                return null;

            foreach (object qualifierOrMapping in Items)
            {
                if (qualifierOrMapping is XstQualifier)
                {
					XstQualifier qrf = qualifierOrMapping as XstQualifier;
                    var newObj = qrf.Process(tctx, data);
                    if (newObj != null)
                    {
                        targetObj = newObj;
                        tctx.currentObject = targetObj;
                        if(!objs.Contains(targetObj))
                            objs.Add(targetObj);
                    }
                }
                else if (qualifierOrMapping is XstMapping)
                {
                    var map = qualifierOrMapping as XstMapping;
                    var obj = map.Execute(tctx, targetObj);
                    if (obj != null)
                    {
                        targetObj = obj;
                    }
                    if(!objs.Contains(targetObj))
                        objs.Add(targetObj);
                }
            }
			return objs;
        }

        internal object InstantiateTargetObject()
        {
            logger.Trace("Transformer. {0} started.", LogHelper.LogMethod());

            try
            {
                if (tgtClass.Contains("JsonObject"))
                    return new JObject();

                Type objectType = Type.GetType(tgtClass);
                if (objectType == null)
                    return null;
                if (tgtClass.Contains("System.String"))
                {
                    return string.Format("");
                }

                object anObject = Activator.CreateInstance(objectType);
                return anObject;
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
                return null;
            }            
        }

		internal object InstantiateTargetObject(string targetClass) 
        {
            logger.Trace ("Transformer. {0} started. Parameters: "
				                     + "targetClass: ({1})",
				                     LogHelper.LogMethod(), targetClass);
            try
            {
                Type objectType = Type.GetType(targetClass);
                if (objectType == null)
                    return null;

                object anObject = Activator.CreateInstance(objectType);
                return anObject;
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
                return null;
            }
        }

		internal void PostConstruct(XstCodec parent) 
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());

            this.Parent = parent;
            if (Items != null)
            {
				foreach(var o in Items) {
					if (o is XstQualifier) {
                        var qualifier = o as XstQualifier;
						qualifier.PostConstruct (parent);
					}
				}
            }
		}

    }
}
