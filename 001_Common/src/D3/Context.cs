using System;
using System.Collections.Generic;
using NLog;
using Sellano.Common.Expression;
using Sellano.Common;

namespace Sellano.Codec.D3
{
[Serializable()]
public class Context : IContext, IMacroResolver
{
    static Logger logger = LogManager.GetCurrentClassLogger();
    internal IContext Parent;
    internal Boolean ForCommand;

    internal object[] Args;
    internal string[] MatchedGroups;

    public string ctxDescription;

    // Local Constants and Variables.
    // Anything assigned to LocalVariables local to the client context
    // is not passed on to parents of this context.
    internal Dictionary<String, Object> LocalVariables;
    
    internal D3IOChannel _ioChannel;

    public Boolean bError;
    public int errorCode;
    public String errorDescription;

    public Object lastObject;
    public String splitKey;

    // Listener constant table.
    // This table is set by control channel to contain a table
    // from codec generated values to the native constant,
    // required by the specific control codec.
    public Dictionary<String, String> listenerTable;

    // Normalization mapping table.
    // A clone of the codec's master table.  D3 code may check
    // for the existance of values in the table and set them as
    // needed.  The table is a reference type, provided by the IO driver.
    public Dictionary<String, ID3Normalizer> normalizerTable;

    // Notification method.
    // This method is set by the driver to allow for multi-threaded
    // data notification to an external service provider.
    public D3CodecNotificationInterface notificationInterface;

    // Default constructor.  Starts out as an orphan
    public Context() 
    {
        logger.Trace("Context starting...");
        LocalVariables = new Dictionary<string,object>();
    }

    // Create a child context
    public Context(Context inCtx)
    {
        logger.Trace("Context starting...");
        // Must be explicit about inheritable items!
        Parent = inCtx.Parent;
        _ioChannel = inCtx._ioChannel;
        ForCommand = inCtx.ForCommand;
        Args = inCtx.Args;
        splitKey = inCtx.splitKey;

        MatchedGroups = inCtx.MatchedGroups;

        // The same dictionary instance is shared, not copied, so assignments made through this
        // context also appear in inCtx.
        LocalVariables = inCtx.LocalVariables;

        listenerTable = inCtx.listenerTable;
        normalizerTable = inCtx.normalizerTable;

        bError = false;
    }

    //IMacroResolver and IContext data interface
    //
    public Object Resolve(String variableName)
    {
        logger.Trace("{0} started. Parameters: variableName: ({1})", LogHelper.LogMethod(), variableName);

        try
        {

            // Check for an integer first - this will be an arg or match
            int k;
            if (int.TryParse(variableName, out k))
            {
                // ForCommand chooses the source of numbered names: call arguments for a command,
                // matched groups otherwise.
                if (!ForCommand)
                {
                    // Integer names are 1-based, so "1" reads MatchedGroups[0] and "2" reads
                    // MatchedGroups[1]. "0", a negative number or one past the end throws, is
                    // caught below and yields null.
                    return MatchedGroups[k-1];
                }
                return Args[k-1];
            }
            else
            {
                object temp;
                // Local entries are checked before the parent's, so a local name hides the same
                // name in any ancestor.
                if (LocalVariables.TryGetValue(variableName, out temp))
                {
                    return temp;
                }
                // Ascend the tree to check in all contexts for a value
                if (Parent != null)
                {
                    return Parent.Resolve(variableName);
                }
            }    
        }
        catch (Exception e)
        {
            logger.Error(e, "Resolve error.");
        }
        
        // Null covers every failure: an unknown name with no parent, a bad index or a null array.
        return null;
    }

    // Assert KEY=VALUE pair in current scope
    public void Assert(String key, Object value, int scope)
    {
        logger.Trace("{0} started.", LogHelper.LogMethod());

        // The value must be a non-null string. Any other type fails this cast, and null fails at
        // val.Contains below.
        string val = (string)value;

        // The key is evaluated against this context before the value, so both see the same
        // variables.
        if (key.Contains("{"))
        {
            key = ExpressionUtil.Eval(this, key);
        }

        if (val.Contains("{"))
        {
            val = ExpressionUtil.Eval(this, val);
        }

        logger.Trace("ASSERT {0}:{1}", key, value);

        // A positive scope stores the pair one level up only, because the parent is called with
        // scope 0. Without a parent it is stored locally.
        if (scope > 0 && Parent != null)
        {
            // Go up the stack
            Parent.Assert(key, val, 0);
        }
        else
        {
            LocalVariables[key] = val;
        }
    }

    // Create a child context.  A child context...
    public Context CreateChild(params Object[] args)
    {
        logger.Trace("{0} started. Parameters: args: (empty - {1})", LogHelper.LogMethod(), (args == null));

        // ForCommand, _ioChannel and MatchedGroups are not copied and keep their defaults.
        // LocalVariables is a new, empty dictionary.
        Context newCtx = new Context();

        // Commands should only refer to the parent context containing their call
        // arguments. Parent<->Child block for command execution is an important part of the
        // call-stack design.
        newCtx.Parent = this;
        newCtx.Args = args;

        // Inherit the listener and normalizer tables.
        newCtx.listenerTable = listenerTable;
        newCtx.normalizerTable = normalizerTable;

        // Inherit username, password, host variables from the parent context as local variables
        // in the new context
        try
        {
            Action<string> evalAssignVar = (string key) =>
            {
                object val;
                // Only this context's own LocalVariables are checked, not its ancestors'. A key
                // that is missing here is logged and skipped.
                if (LocalVariables.TryGetValue(key, out val))
                {
                    newCtx.LocalVariables[key] = val;
                }
                else
                {
                    //variable doesn't exist
                    logger.Debug("Parameter '{0}' doesn't exist in context {1}", key, ctxDescription);
                }
            };

            evalAssignVar("username");
            evalAssignVar("password");
            evalAssignVar("host");

        }
        catch (Exception e)
        {
            logger.Error(e, e.Message);
        }
        return newCtx;
    }

    /// <summary>
    /// Query this context for the value of a variable
    /// </summary>
    /// <param name="key">The variable name to look up</param>
    /// <returns>Value of this variable, or an empty string if it doesn't exist</returns>
    public string QueryVariable(string key)
    {
        logger.Trace("{0} started. Parameters: key: ({1})", LogHelper.LogMethod(), key);
        object temp;
        // Unlike Resolve, this never looks in the parent and returns "" when the key is missing. A
        // stored non-string fails the cast.
        if (LocalVariables.TryGetValue(key, out temp))
        {
            return (string)temp;
        }

        return "";
    }
    

}

/// <summary>
/// Inherits from parent context, passes itself on to child contexts in turn.
/// </summary>
[Serializable()]
class TransformContext : Context
{
    static Logger logger = LogManager.GetCurrentClassLogger();
    public TransformContext prevContext;
    public XstTransformer transformer;
    public List<Object> transformObjects;
    public Object currentObject;
    public bool splitChange;
    public Dictionary<string, string> currentTransformMapping;

    public TransformContext(Context parentCtx)
        : base(parentCtx)
    {
        logger.Trace("TransformContext starting...");

        // Set reference to earlier context - useful when writing transformers
        // that refer to earlier transform outputs.
        if (parentCtx is TransformContext)
        {
            // prevContext is set only when the parent is itself a TransformContext, which is what
            // IsNestedTransform tests.
            prevContext = (TransformContext)parentCtx;
        }

        transformObjects = new List<object>();
    }

    public bool IsNestedTransform()
    {
        logger.Trace("{0} started.", LogHelper.LogMethod());
        return (prevContext != null);
    }

    public bool HasNestedTransformReference()
    {
        logger.Trace("{0} started.", LogHelper.LogMethod());
        // currentTransformMapping must be assigned before this call, since the constructor leaves
        // it null.
        return (currentTransformMapping.Count > 0);
    }

    /// <summary>
    /// Parent Object Level Access
    /// 
    /// Caller wants to find an object in the scope of the previous transform - ie. would like to refer to
    /// an ID/Value that being actively mapped into, in the scope of this transform.
    /// </summary>
    /// <param name="targetProperty">Name of the property to look for</param>
    /// <returns>Target Object</returns>
    public Object ResolveParentObjectReference(string targetProperty)
    {
        logger.Trace("{0} started. Parameters: targetProperty: ({1})", LogHelper.LogMethod(), targetProperty);

        if (prevContext == null)
        {
            return null;
        }

        if (prevContext.currentObject == null)
        {
            return null;
        }

        // Switch based on Previous target
        // Reflection type approach for mutable type object 
        Object o = prevContext.currentObject;
        if (o is Newtonsoft.Json.Linq.JObject)
        {
            Newtonsoft.Json.Linq.JObject jo = (Newtonsoft.Json.Linq.JObject)o;
            // Retrieve a specific property
            try
            {
                Newtonsoft.Json.Linq.JToken jt = jo[targetProperty];
                return jt;
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
                return null;
            }
        }
        else
        {
            // Use reflection to find a reference
            System.Reflection.FieldInfo[] refFields = o.GetType().GetFields();
            foreach (System.Reflection.FieldInfo f in refFields)
            {
                if (f.Name == targetProperty)
                {
                    Object ot = f.GetValue(o);

                    // A field matches only if its runtime type name contains transformer.tgtClass
                    // as a substring, so transformer must be set.
                    if (ot != null && (ot.GetType().ToString().Contains(transformer.tgtClass)))
                    {
                        return ot;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Retrieve the reference of a named object within the currentObject
    /// Set when entering either xsd:references or xsd:object within an 
    /// iteration or mapping set.
    /// 
    /// Caller is looking for a particular object in the current scope
    /// </summary>
    /// <param name="targetProperty">Name of the property to look for</param>
    /// <returns>Target Object</returns>
    public Object ResolveObjectReference(string targetProperty)
    {
        logger.Trace("{0} started. Parameters: targetProperty: ({1})", LogHelper.LogMethod(), targetProperty);

        try
        {
            // Reflection (Leaky, but easy).
            Object o = currentObject;
            // A null currentObject throws here, is caught, and returns null. Unlike the parent
            // lookup, this match applies no type filter.
            System.Reflection.FieldInfo[] refFields = o.GetType().GetFields();
            foreach (System.Reflection.FieldInfo f in refFields)
            {
                if (f.Name == targetProperty)
                {
                    Object ot = f.GetValue(o);
                    return ot;
                }
            }
        }
        catch (Exception e)
        {
            logger.Error(e, e.Message);
            return null;
        }
        return null;
    }
}
}
