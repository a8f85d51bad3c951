/*
 * Contract for evaluating expression strings into XPath node sets, with scope reset and a
 * credential.
 */
using System.Xml.XPath;

namespace Sellano.Common.Expression
{
	public interface IDataResolver
	{
		XPathNodeIterator Eval(IResolver parent, string expr);
		void Reset(int scope);
        System.Net.NetworkCredential Credential { get; }
	}
}
