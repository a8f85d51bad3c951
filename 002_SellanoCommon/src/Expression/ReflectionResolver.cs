/*
 * Resolves a dotted path such as "order.customer.name" against the context object, one segment at
 * a time, each step feeding the next. Each segment is matched case-insensitively against the
 * current object's public fields first, then its public properties, then, if the object is an
 * IDictionary, the string form of its keys. A null met along the way makes the whole path resolve
 * to null. A segment that matches nothing throws VariableNotResolvedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Sellano.Common.Expression
{
    public class ReflectionResolver : IMacroResolver
    {
        private readonly object _contextObject;
        public object ContextObject
        {
            get { return _contextObject; }
        }

        public ReflectionResolver(object contextObject)
        {
            _contextObject = contextObject;
        }

        public object Resolve(string macro)
        {
            // Segments are trimmed, so "order . total" resolves like "order.total". The empty
            // segment in "a..b" matches no field or property.
            var fields = macro.Split('.');
            var cur = _contextObject;
            foreach (var field in fields)
            {
                cur = EvalField(field.Trim(), cur);
            }

            return cur;
        }

        /// <summary>
        /// Joins the strings with commas and no spaces: {"a","b"} gives "a,b", and an empty
        /// sequence gives "".
        /// </summary>
        private static string ToCST(IEnumerable<string> objs)
        {
            var cst = "";
            var delim = "";
            foreach (var obj in objs)
            {
                cst += delim + obj;
                delim = ",";
            }

            return cst;
        }

        private static object EvalField(string field, object obj)
        {
            // Once a segment yields null, every later segment returns null instead of throwing, so
            // "a.b.c" with a null "a" gives null.
            if (obj == null)
            {
                return null;
            }

            // Fields are tried before properties, so a field wins over a property of the same
            // name. Among names that differ only in case, the first one reflection returns wins.
            var fields = obj.GetType().GetFields();
            foreach (var fi in fields)
            {
                if (fi.Name.Equals(field, StringComparison.InvariantCultureIgnoreCase))
                {
                    return fi.GetValue(obj);
                }
            }

            var properties = obj.GetType().GetProperties();
            foreach (var pi in properties)
            {
                if (pi.Name.Equals(field, StringComparison.InvariantCultureIgnoreCase))
                {
                    return pi.GetValue(obj, null);
                }
            }

            // Keys are compared through ToString in a linear scan. Members of the dictionary type
            // are tried first, so on a Dictionary the path "Count" returns its Count property, not
            // an entry keyed "Count".
            if (obj is IDictionary)
            {
                var dict = (IDictionary)obj;
                foreach (var key in dict.Keys)
                {
                    if (key.ToString().Equals(field, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return dict[key];
                    }
                }
            }

            throw new VariableNotResolvedException("'" + field + "' not found by reflection");
        }
    }
}
