namespace Sellano.Codec.D3 {
    using System;
    using System.CodeDom.Compiler;
    using System.Reflection;
    using System.Xml.Serialization;
	using System.ComponentModel;
	using Sellano.Common;
	using Sellano.Common.Expression;
	using System.Collections.Generic;
	using System.Linq;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.example/CodecDriver")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class XstQualifier : ID3LineProcessor
    {   
		public XstListener theListener;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool bQualified;

		[XmlIgnore]
		public bool bNestedTransform;

		private string betweenStart;

		private string betweenEnd;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        internal XstCodec Parent;
        
        private object[] itemsField;
        
        private string matchField;
        
        private string transformerField;
        
        private string listenerField;
	    public Dictionary<string, string> GetNestedTransformReference()
	    {
		    return this.nestedTransformMappingReference;
	    }
		public bool HasTransformer()
		{
			return !string.IsNullOrEmpty(this.transformer);
		}

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Assert", typeof(XstAssert))]
        [System.Xml.Serialization.XmlElementAttribute("Error", typeof(XstError))]
        [System.Xml.Serialization.XmlElementAttribute("Mapping", typeof(XstMapping))]
        [System.Xml.Serialization.XmlElementAttribute("Qualifier", typeof(XstQualifier))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string match {
            get {
                return this.matchField;
            }
            set {
                this.matchField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="IDREF")]
        public string transformer {
            get {
                return this.transformerField;
            }
            set {
                this.transformerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="IDREF")]
        public string listener {
            get {
                return this.listenerField;
            }
            set {
                this.listenerField = value;
            }
        }
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		private Dictionary<string, string> nestedTransformMappingReference = new Dictionary<string, string>();
        /// <remarks/>
        public object Process(Context ctx, string input)
        {
            logger.Trace ("Qualifier. {0} started. Parameters: "
				                     + "ctx: (empty - {1}), input: ({2})",
				                     LogHelper.LogMethod(), ctx == null, input);
            object ret = null;
            bQualified = false;
            bNestedTransform = false;
            string exMatch = match;
            if (match.Contains("{"))
            {
                exMatch = ExpressionUtil.Eval(ctx, match);
            }
            string[] mats;
            string extracted;
            if (IsBetween ()) {
				exMatch = betweenStart;
			}
			if (!RegexUtil.Match(input, exMatch, out mats, out extracted))
            {
                return null;
            }
            ctx.MatchedGroups = mats;
			if (exMatch.Contains ("(?:") && !mats.Any ()) {
				extracted = input;
			}
            logger.Trace("XstQualifier Process: {0}", input);
            bQualified = true;
            object targetObj = null;
            TransformContext transContext = null;
            if (HasTransformer())
            {
                XstTransformer trans = Parent.FindTransformer(transformer);
                if (trans != null)
                {
                    if (!string.IsNullOrEmpty(trans.tgtClass))
                    {
                        transContext = new TransformContext(ctx);
                        transContext.transformer = trans;
                        
                        transContext.splitChange = EvaluateSplitCondition(transContext, input);
                        
                        if (!transContext.splitChange)
                        {
                            transContext.currentObject = ctx.lastObject;
                        }
                        if (transContext.currentObject != null && !transContext.currentObject.GetType().FullName.Contains(transContext.transformer.tgtClass) && !transContext.transformer.tgtClass.Contains("JsonObject"))
                        { 
                            transContext.currentObject = null;
                        }
                        if (this.HasTransformer())
                        {
                            transContext.currentTransformMapping = this.GetNestedTransformReference();
                        }

                        ret = trans.Process(transContext, extracted);

                        if (transContext.lastObject != null)
                        {
                            ctx.lastObject = transContext.lastObject;
                            ctx.splitKey = transContext.splitKey;
                        }

                        var list = ret as List<object>;
                        //if transformer is 'plural' keep result as a List
                        //else pick first object in List
                        if (ret != null && !transContext.transformer.plural && list.Count > 0)
                        {
                            ret = list[0];
                        }

                    }
                }
            }
            else
            {
                if (ctx is TransformContext)
                {
                    transContext = (TransformContext)ctx;
                    targetObj = transContext.currentObject;
                }
            }
            
            if (Items != null)
            {
                foreach (object qualifierOrMapOrError in Items)
                {
                    if (qualifierOrMapOrError is XstQualifier)
                    {
                        XstQualifier qrf = qualifierOrMapOrError as XstQualifier;
                        var newObj = qrf.Process(ctx, extracted);
                        if (newObj != null)
                        {
                            targetObj = newObj;
                            if (ctx is TransformContext)
                            {
                                var tctx = (TransformContext)ctx;
                                tctx.currentObject = targetObj;
                            }
                        }
                    }
                    else if (qualifierOrMapOrError is XstMapping)
                    {
                        var map = qualifierOrMapOrError as XstMapping;
                        // without a transformer there is no object to map onto
                        if (transContext != null && transContext.IsNestedTransform() && map.expr.Contains("${}"))
                        {
                            bNestedTransform = true;
                        }
                        targetObj = transContext != null ? transContext.currentObject : null;
                        if (targetObj != null)
                        {
                            object obj = map.Execute(transContext, targetObj);
                            if (obj != null)
                            {
                                targetObj = obj;
                            }
                        }
                    }
                    else if (qualifierOrMapOrError is XstAssert)
                    {
                        var assert = qualifierOrMapOrError as XstAssert;
                        assert.Execute(ctx);
                    }
                    else if (qualifierOrMapOrError is XstError)
                    {
                        var error = qualifierOrMapOrError as XstError;
                        error.Process(ctx);
                        return null;
                    }
                }
            }

            if(bNestedTransform)
            {
                return transContext.prevContext.currentObject;
            }

            if (ctx is TransformContext && targetObj != null)
            {
                ret = targetObj;
            }
            
            //no more qualification if transformer return an empty list
            if (this.transformer != null && ret != null && ret is List<object>)
            {
                List<object> lret = ret as List<object>;
                if (lret.Count == 0)
                {
                    return ret;
                }

            }


            //call listener if data is set
			if (ctx.notificationInterface != null) 
			{
				lock (ctx.notificationInterface) 
				{
                    if (theListener != null)
                    {
                        if (theListener.impl != null && ret != null)
                        {
                            if (theListener.impl == "-" || theListener.impl == "default")
                            {
                                //notify driver
                                if (ctx.listenerTable.Keys.Contains(theListener.id))
                                {
                                    string listenerName = null;
                                    ctx.listenerTable.TryGetValue(theListener.id, out listenerName);
                                    this.NotifyFeedbackListener(ctx, listenerName, ret);
                                }
                            }
                        }
                        theListener.Execute(ctx);
                    }
                    
				}                
			}

			return ret;
        }
        
		public void NotifyFeedbackListener(Context ctx, string listenerName, object obj)
		{
            logger.Trace ("Qualifier. {0} started. Parameters: "
				                     + "ctx: (empty - {1}), listenerName: ({2}), obj: (empty - {3})",
				                     LogHelper.LogMethod(), ctx == null,
					listenerName, obj == null);

			MethodInfo mi = ctx.notificationInterface.GetType ().GetMethod (listenerName);
			if (mi == null) 
			{
                logger.Error("Could not find listener: {0}", listenerName);
				return;
			}

			mi.Invoke (ctx.notificationInterface, new object[] { obj });
		}

        public bool EvaluateSplitCondition(Context ctx, string input)
        {
            logger.Trace("Qualifier. {0} started. Parameters: "
                                     + "ctx: (empty - {1}), input: ({2})",
                                     LogHelper.LogMethod(), ctx == null, input);
			if (ctx.GetType ().ToString ().Contains ("D3.Context")) 
			{
				return false;
			}

            TransformContext tctx = (TransformContext)ctx;
            //if splitExpr is empty return true
            if (string.IsNullOrEmpty(tctx.transformer.splitExpr))
            {
                return true;
            }
            
            string[] matches;
            string extracted;
            if (!RegexUtil.Match(input, tctx.transformer.splitExpr, out matches, out extracted))
            {
                return false;
            }
            if (matches.Length == 0)
            {
                return false;
            }

            //evaluate the change on the last group
            int index = matches.Length - 1;
            if (string.IsNullOrEmpty(tctx.splitKey))
            {
                tctx.splitKey = matches[index];
            }
            if (tctx.splitKey.Equals(matches[index]))
            {
                return false;
            }
            tctx.splitKey = matches[index];
            return true;
        }

		public bool IsBetween()
		{
            logger.Trace("Qualifier. {0} started.", LogHelper.LogMethod());

            if (!string.IsNullOrEmpty(this.betweenStart))
				return true;
			return false;
		}
		public bool IsBetweenStart (string input)
		{
            logger.Trace("Qualifier. {0} started. Parameters: "
                                     + "input: ({1})",
                                     LogHelper.LogMethod(),
                                     input);
			if (!this.IsBetween())
				return false;
			
			string[] mats;
			string extracted;
			if (!RegexUtil.Match (input, this.betweenStart, out mats, out extracted)) {
				return false;
			}

			return true;
		}
		public bool IsBetweenEnd (string input)
		{
            logger.Trace("Qualifier. {0} started. Parameters: "
                                     + "input: ({1})",
                                     LogHelper.LogMethod(),
                                     input);
			string[] mats;
			string extracted;
			if (!RegexUtil.Match (input, this.betweenEnd, out mats, out extracted))
			{
				return false;
			}
			return true;
		}

        internal void PostConstruct (XstCodec parent)
        {
            logger.Trace("Qualifier {0} started.", LogHelper.LogMethod());
            this.Parent = parent;

            if (this.match.IndexOf("between:", StringComparison.Ordinal) == 0)
            {
                string[] mats;
                string extracted;
                try
                {
                    string between = @"between:\((.*)\)and\((.*)\)";
                    if (RegexUtil.Match(this.match, between, out mats, out extracted))
                    {
                        if (mats.Length == 2)
                        {
                            this.betweenStart = mats[0];
                            this.betweenEnd = mats[1];
                        }
                    }
                }
                catch(Exception e)
                {
                    logger.Error(e, e.Message);
                    this.betweenStart = "";
                    this.betweenEnd = "";
                }
            }
			nestedTransformMappingReference.Clear();
			//set nestedTransformMapping
			if (Items != null)
			{
				foreach (var o in Items)
				{
					if (o is XstMapping && (o as XstMapping).expr == "${}")
					{
						var trans = Parent.FindTransformer (transformer);
						nestedTransformMappingReference.Add ((o as XstMapping).tgt, trans.tgtClass);
					}
				}
			}
			
			//set listener
			if(this.listener != null)
                theListener = Parent.FindListener(this.listener);
            
        }

    }
}
