/*
 * Expands template strings. It first resolves ${v:if}...${v:else}...${v:endif} blocks, then
 * replaces #{...} with the first node from the resolver's XPath evaluation and ${...} with a macro
 * value. The private Eval scans braces left to right, expands each placeholder's inner text first
 * and converts values with Object2String. It then rescans the result until no prefix remains, up
 * to five levels deep. EvalMacro splits a macro into name, "??" default and bracketed transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Net;

namespace Sellano.Common.Expression
{
    /// <summary>
    /// Provides retrieval and evaluation of path and expression language
    ///  
    /// Match xpath constructs enclosed by #{}
    /// Match macro expressions enclosed by ${}
    /// 
    /// For example: 
    /// 1.) {#{xpath}
    /// 2.) {#{(xpath)[position]}
    /// 3.) {$variable??default[transform]}
    /// 
    /// Date time transforms:
    /// {$macro[d(yyyy-MM-dd HH:mmmm:ss)]}
    /// {$macro[d(MMM d,`yyyy)]}
    /// {$macro[d(hh:mm)]}
    /// {$macro[d(M-d-yy)]}
    /// {#{xpath}[d(/)]} <- no fmt = date
    /// {#{xpath}[d(hh:mm)]}
    /// 
    /// number/string transforms:
    /// {#{xpath}[short]}
    /// {#{xpath}[f.0]} <- float
    /// {#{xpath}[u]} <- to upper
    /// 
    /// Embedded expressions:
    /// ${value??${s:macro??default[t1(fmt)]convert[t2(fmt2)]]
    /// </summary>
    public class ExpressionUtil
    {

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Markers of the conditional block syntax handled by EvalVMacros: vIf stops before the
        /// condition text, while vElse and vEndif include their closing brace and are matched
        /// whole.
        /// </summary>
        private const string vExprPrefix = "${v:";
        private const string vIf = "${v:if";
        private const string vElse = "${v:else}";
        private const string vElif = "${v:elif";
        private const string vEndif = "${v:endif}";

        public static string Eval(IResolver resolver, string expression)
        {
            return Eval(resolver, expression, false);
        }

        public static string Eval(IMacroResolver macroResolver, string expression)
        {
            // Only ${...} expressions work through this overload; any #{...} placeholder throws
            // NotSupportedException from MacroOnlyResolver.Eval, which no catch here handles.
            return Eval(new MacroOnlyResolver(macroResolver), expression, false);
        }

        /// <summary>
        /// Returns the raw value instead of text when the whole string is one placeholder: the
        /// XPathNodeIterator for #{...}, or the resolved object, such as an unformatted DateTime,
        /// for ${...}.
        /// </summary>
        public static object EvalObject(IResolver resolver, string expression)
        {
            if (expression.StartsWith("#{") && expression.EndsWith("}"))
                return resolver.Eval(resolver, expression.Substring(2, expression.Length - 3));

            if (expression.StartsWith("${") && expression.EndsWith("}"))
            {
                string expr = expression.Substring(2, expression.Length - 3).Trim();
                return EvalMacro(resolver, expr);
            }

            Logger.Debug("Expression converted to string instead of object: {0}. {1}",expression,LogHelper.LogLine());
            return Eval(resolver, expression);
        }

        public static string Eval(IResolver resolver, string expression, bool ignoreNotFoundError)
        {
            try
            {
                // The inner pass always runs strict, so one unresolved placeholder aborts the
                // whole string. The flag only decides below whether that gives null or a new
                // exception naming the full expression, and the depth-limit error is handled the
                // same way.
                return Eval(0, resolver, expression, false);
            }
            catch (VariableNotResolvedException x)
            {
                Logger.Error(x, x.Message);
                if (ignoreNotFoundError)
                {
                    return null;
                }
                throw new VariableNotResolvedException("Eval failed " + expression);
            }
        }

        private static object EvalMacro(IResolver resolver, string expr)
        {
            string defaultExpr = null;
            string transform = null;
            // The default is split off first and the bracket transform second, so a transform must
            // come before "??": "date[d(yyyy)]??'n/a'" gives variable date, transform d(yyyy) and
            // default 'n/a'.
            int i = expr.IndexOf("??");
            if (i > 0)
            {
                defaultExpr = expr.Substring(i + 2);
                expr = expr.Substring(0, i).Trim();
            }
            i = expr.IndexOf('[');
            if (i > 0)
            {
                if (!expr.EndsWith("]")) throw new Exception("not closed with ']' in expression '" + expr + "'");
                // The transform is everything between the first '[' and the final ']', so nested
                // brackets stay inside it.
                transform = expr.Substring(i + 1, expr.Length - i - 2);
                expr = expr.Substring(0, i);
            }
            return EvalMacro(resolver, expr, defaultExpr, transform);
        }

        private static object EvalMacro(IResolver resolver, string var, string otherwise, string transform)
        {
            object v = null;
            try
            {
                // Only VariableNotResolvedException is absorbed here. It turns into a null value
                // that the default below can replace, while other resolver exceptions propagate.
                v = resolver.Resolve(var);
            }
            catch (VariableNotResolvedException x)
            {
                Logger.Error(x, "Variable not resolved: {0}.", var);
            }
            if (v == null || (v is string && String.IsNullOrEmpty((string)v)))
            {
                // Without a default, the null or empty value is kept, and Eval then treats null as
                // unresolved.
                if (otherwise != null)
                {
                    otherwise = otherwise.Trim();
                    // A blank default gives "" and a quoted one gives its literal text, so 'n/a'
                    // becomes n/a. Anything else is resolved as another variable name, without the
                    // exception guard used above.
                    if (String.IsNullOrEmpty(otherwise))
                    {
                        v = "";
                    }
                    else if (otherwise.StartsWith("'") && otherwise.EndsWith("'"))
                    {
                        v = otherwise.Substring(1, otherwise.Length - 2);
                    }
                    else
                    {
                        v = resolver.Resolve(otherwise);
                    }
                }
            }
            // recursively evaluate the default
            if (transform != null && v != null)
            {
                // This expansion happens only when a transform is present; without one the value
                // is returned unexpanded, though the caller's rescan may still expand it.
                if (v is string)
                {
                    string s = (string) v;
                    if (s.Contains("{"))
                    {
                        v = Eval(resolver, s);
                    }
                }
                // A DateTime value goes to the date transformer; every other value, including
                // expanded strings, is transformed as text through ToString.
                if (v is DateTime)
                {
                    return DateTimeTransformer.Tranform(transform, (DateTime) v);
                }
                return StringTransformer.Tranform(transform, v.ToString());
            }
            return v;
        }

        private static string Eval(int depth, IResolver resolver, string inputExpr, bool ignoreNotFoundError)
        {
            if (string.IsNullOrEmpty(inputExpr))
            {
                return inputExpr;
            }
            // Each rescan of text produced by substitutions adds one level, so values that keep
            // producing new placeholders stop with an exception after five levels.
            if (depth >= 5)
            {
                throw new VariableNotResolvedException("Over nested macro definitions");
            }
            // Conditional blocks are resolved before placeholders, so only placeholders in the
            // chosen branch are evaluated.
            string s = EvalVMacros(depth, resolver, inputExpr, ignoreNotFoundError);
            int i = 0;
            int p;
            string s2 = "";
            while ((p = s.IndexOf('{', i))>= 0)
            {
                if (p == 0)
                {
                    s2 += s.Substring(0, 1);
                    i = p + 1;
                    continue;
                }
                char opt = s[p - 1];
                // A brace not preceded by # or $ is ordinary text and is copied along with
                // everything before it.
                if (opt != '#' && opt != '$')
                {
                    s2 += s.Substring(i, p + 1 - i);
                    i = p + 1;
                    continue;
                }
                int q = 0;
                int l = -1;
                // Finds the matching '}' by counting inner brace pairs, so "${a??${b}}" closes at
                // the last brace rather than the first.
                for (int j = p + 1; j < s.Length; j++)
                {
                    char c = s[j];
                    if (c == '{')
                    {
                        q++;
                    }
                    else if (c == '}')
                    {
                        if (q == 0)
                        {
                            l = j;
                            break;
                        }
                        q--;
                    }
                }
                if (l <= 0)
                {
                    throw new ExpressionSyntaxException("Unmatched open brace in '" + s + "'");
                }
                string s3 = s.Substring(p + 1, l - p - 1);
                // Inner placeholders are expanded first through the public Eval, which restarts at
                // depth 0: in "${${key}}" the value of key becomes the macro name looked up next.
                if (s3.Contains("{"))
                {
                    s3 = Eval(resolver, s3, ignoreNotFoundError);
                }
                if (resolver == null)
                {
                    throw new ResolverNotAvailableException("Resolver not avaiable");
                }
                char opt2 = s[p - 1];
                object obj = null;
                if (opt2 == '#')
                {
                    // Only the first node of the XPath result is used, and an empty node set
                    // leaves obj null.
                    XPathNodeIterator xPathNodeIterator = resolver.Eval(resolver, s3);
                    if (xPathNodeIterator.MoveNext())
                    {
                        obj = xPathNodeIterator.Current;
                    }
                }
                else if (opt2 == '$')
                {
                    obj = EvalMacro(resolver, s3);
                }
                else
                {
                    obj = "{" + s3 + "}";
                }
                // With ignoreNotFoundError set, a null value is substituted as empty text, which
                // removes the placeholder.
                if (obj == null && !ignoreNotFoundError)
                {
                    throw new VariableNotResolvedException("Unable to resolve '" + s3 + "'");
                }
                // p - 1 - i leaves the # or $ prefix out of the copied text. For "Hi ${name}!"
                // with name resolving to Bob, s2 becomes "Hi Bob", and "!" is appended after the
                // loop.
                s2 = s2 + s.Substring(i, p - 1 - i) + Object2String(obj);
                i = l + 1;
            }
            if (i < s.Length)
            {
                s2 += s.Substring(i);
            }
            // Substituted values may themselves contain expressions, so the whole result is
            // scanned again one level deeper.
            if (s2.Contains("#{") || s2.Contains("${"))
            {
                s2 = Eval(depth + 1, resolver, s2, ignoreNotFoundError);
            }
            if (Logger.IsDebugEnabled && depth == 0 && s2 != inputExpr)
            {
                Logger.Trace("Expression resolution: {0}->{1}", inputExpr, s2);
            }
            return s2;
        }

        // ${v:if[value(transform)]}xxx${v:else}xxx${v:endif}
        private static string EvalVMacros(int depth, IResolver resolver, string expression, bool ignoreNotFoundError)
        {
            if (!expression.Contains(vExprPrefix))
            {
                return expression;
            }
            int start = 0;
            int index;
            string expressionBuilder = "";
            while ((index = expression.IndexOf(vIf, start, StringComparison.Ordinal)) >= 0)
            {
                // extract the macro expression after ${v:if
                int m1 = index + vIf.Length + 1;
                // m1 skips the one character after "${v:if", and the condition runs to the next
                // '}': in "${v:if flag}yes${v:else}no${v:endif}" the condition is "flag".
                int i = expression.IndexOf('}', m1);
                if (i < 0)
                {
                    throw new Exception(vIf + " not closed with }");
                }
                string expr = expression.Substring(m1, i - m1);

                i++;
                // v1 starts the true branch and v2 ends it at the else or endif. e1 starts the
                // else branch and v3 ends it at the endif. A value of -1 means the marker was not
                // seen.
                int v1 = i;
                int v2 = -1;
                int e1 = -1;
                int v3 = -1;
                // depth is to track nested macros
                int depth1 = 1;
                while ((i = expression.IndexOf(vExprPrefix, i)) >= 0)
                {
                    // Ten characters is the length of "${v:endif}", which is enough to test every
                    // marker by prefix.
                    string v = expression.Substring(i, 10);
                    if (v.StartsWith(vIf))
                    {
                        depth1++;
                        i += 4;
                        continue;
                    }
                    if (v.StartsWith(vEndif))
                    {
                        depth1--;
                        if (depth1 == 0)
                        {
                            if (e1 > 0)
                                v3 = i;
                            else
                                v2 = i;
                            i += vEndif.Length;
                            break;
                        }
                    }
                    else if (v.StartsWith(vElse) && depth1 == 1)
                    {
                        // Only an else at the outer level splits this block; an else inside a
                        // nested if belongs to that if.
                        v2 = i;
                        // index where the else branch starts
                        e1 = i + vElse.Length;
                    }
                    i += 4;
                }
                if (depth1 > 0)
                {
                    throw new Exception(vIf + "} not closed with " + vEndif);
                }
                bool bv = false;
                try
                {
                    object obj = EvalMacro(resolver, expr);
                    string s = Object2String(obj);
                    // The condition is false when the value is null or empty, "0", or "false" in
                    // any letter case. It is also false when evaluating it throws, since that
                    // error is only logged.
                    bv = (!string.IsNullOrEmpty(s) && s != "0" && String.Compare("false", s, true) != 0);
                } catch (Exception x)
                {
                    Logger.Error(x, x.Message);
                }
                string expr2 = "";
                // With a false condition and no else block, the whole block is replaced by
                // nothing.
                if (bv)
                {
                    // take the "v"
                    expr2 = expression.Substring(v1, v2 - v1);
                }
                else if (e1 > 0)
                {
                    // take the "e"
                    expr2 = expression.Substring(e1, v3 - e1);
                }
                // The text before the block plus the chosen branch is kept, and scanning resumes
                // after the endif.
                expressionBuilder = expressionBuilder + expression.Substring(start, index - start) + expr2;
                start = i;
            }
            if (start < expression.Length)
            {
                expressionBuilder += expression.Substring(start);
            }
            // Nested ifs inside the chosen branch were copied verbatim, so another pass resolves
            // them, outer blocks first.
            if (expressionBuilder.Contains(vIf))
            {
                expressionBuilder = EvalVMacros(depth + 1, resolver, expressionBuilder, ignoreNotFoundError);
            }
            return expressionBuilder;
        }

        private static string Object2String(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            // Strings are checked before IEnumerable because a string is itself enumerable;
            // otherwise "ab" would become "a,b".
            if (obj is string)
            {
                return (string) obj;
            }
            if (obj is IEnumerable)
            {
                StringBuilder stringBuilder = new StringBuilder();
                IEnumerable col = (IEnumerable) obj;
                IEnumerator enumerator = col.GetEnumerator();
                
                bool first = true;
                while (enumerator.MoveNext())
                {
                    // Elements are joined with commas: a list of 1, 2, 3 gives "1,2,3".
                    stringBuilder.Append((first? "": ",") + enumerator.Current);
                    first = false;
                }
                if (stringBuilder.Length > 0)
                {
                    return stringBuilder.ToString();
                }
                // An empty collection yields null, which becomes empty text when concatenated and
                // makes a ${v:if} condition false.
                return null;
            }
            // Other objects use ToString, which for an XPathNavigator node is the node's string
            // value.
            return obj.ToString();
        }

    }

    /// <summary>
    /// Raised by Eval when a placeholder yields no value or nesting goes past five levels.
    /// </summary>
    public class VariableNotResolvedException : Exception
    {
        public VariableNotResolvedException(string message) : base(message)
        {
        }
    }

    public class ResolverNotAvailableException : Exception
    {
        public ResolverNotAvailableException(string message) : base(message)
        {
        }
    }

    public class ExpressionSyntaxException : Exception
    {
        public ExpressionSyntaxException(string message) : base(message)
        {
        }
    }

    public class DataNotFoundException : Exception
    {
        public DataNotFoundException(string message) : base(message)
        {
        }
    }

    public class EndpointModelUndetermined : Exception
    {
        public EndpointModelUndetermined(string message) 
            : base(message)
        {
        }
    }

    /// <summary>
    /// A resolver combining a data resolver and a macro resolver
    /// </summary>
    public class SimpleResolver : IResolver
    {
        private readonly DataResolver _dataResolver;
        private readonly IMacroResolver _macroResolver;

        public SimpleResolver(DataResolver dataResolver, IMacroResolver macroResolver)
        {
            _dataResolver = dataResolver;
            _macroResolver = macroResolver;
        }

        public object Resolve(string variableName)
        {
            return _macroResolver.Resolve(variableName);
        }

        /// <summary>
        /// XPath evaluation goes to the data resolver with this instance as its parent, whatever
        /// parent was passed in.
        /// </summary>
        public XPathNodeIterator Eval(IResolver parent, string expr)
        {
            return _dataResolver.Eval(this, expr);
        }

        public void Reset(int scope)
        {
            _dataResolver.Reset(scope);
        }

        #region Implementation of IDataResolver

        public NetworkCredential Credential { get; set; }

        #endregion
    }

    public class MacroOnlyResolver : IResolver
    {
        private readonly IMacroResolver _macroResolver;

        public MacroOnlyResolver(IMacroResolver macroResolver)
        {
            _macroResolver = macroResolver;
        }

        public object Resolve(string variableName)
        {
            return _macroResolver.Resolve(variableName);
        }

        public XPathNodeIterator Eval(IResolver parent, string expr)
        {
            throw new NotSupportedException("XPath evaluation is not supported by a macro only resolver");
        }

        public void Reset(int scope)
        {
        }

        #region Implementation of IDataResolver

        public NetworkCredential Credential
        {
            get { throw new NotSupportedException("Credential is not supported by a macro only resolver"); }
            set { throw new NotSupportedException("Credential is not supported by a macro only resolver"); }
        }

        #endregion
    }

}
