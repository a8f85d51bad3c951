/*
 * Evaluates a textual condition of the form `left==right` or `left!=right` against a Context. Text
 * containing "{" is first expanded by `ExpressionUtil.Eval`. It is then split on the operator and
 * the trimmed sides are compared as strings. An empty condition is true; text that does not split
 * into exactly two parts, or that throws, is false.
 */
using System;
using Sellano.Common.Expression;
using NLog;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    class D3Condition
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Only these two are tried, so the ordering cases in `Compare` are never reached from
        /// `EvaluateCondition`.
        /// </summary>
        internal static String[] operatorList = new string[] { "==", "!=" };

        public static bool EvaluateCondition(Context ctx, String condition)
        {
            logger.Trace("{0} started. Parameters: ctx: (empty - {1}), condition: (empty - {2})", LogHelper.LogMethod(), (ctx == null), string.IsNullOrEmpty(condition));

            if (String.IsNullOrEmpty(condition))
            {
                return true;
            }

            try
            {
                string lcondition = condition;

                if (condition.Contains("{"))
                {
                    lcondition = ExpressionUtil.Eval(ctx, condition);
                }

                // "==" is tried first. Example: "a!=b" gives one part for "==", then two parts for
                // "!=", so the comparison is a versus b.
                foreach (string op in operatorList)
                {
                    // split on the whole operator, so that '=' or '!' in a value stay in it
                    string[] sais = lcondition.Split(new[] { op }, StringSplitOptions.None);
                    // More than two parts is rejected too; "a==b==c" gives three parts and then
                    // one part, so it ends false.
                    if (sais.Length == 2)
                    {
                        bool result = D3Condition.Compare(op, sais[0].Trim(), sais[1].Trim());
                        logger.Trace("EvaluateCondition: {0}, result: {1}", lcondition, result);
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception encountered while evaluating condition.");
            }

            return false;
        }

        internal static bool Compare<T>(string op, T x, T y) where T : IComparable
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());

            switch (op)
            {
                case "==":
                    return x.CompareTo(y) == 0;
                case "!=":
                    return x.CompareTo(y) != 0;
                case ">":
                    return x.CompareTo(y) > 0;
                case ">=":
                    return x.CompareTo(y) >= 0;
                case "<":
                    return x.CompareTo(y) < 0;
                case "<=":
                    return x.CompareTo(y) <= 0;
            }

            // Any operator not listed falls through to false.
            return false;
        }
    }
}
