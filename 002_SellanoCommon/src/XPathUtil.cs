/*
 * Static helpers that read values out of XML through XPath. Load parses a string with namespaces
 * stripped by XmlStringUtil. The Get methods take the first node a path selects and convert its
 * string value. A null start or an empty selection gives null, or false for GetBool. The
 * child-node methods walk every match of a query and collect inner XML.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Sellano.Common
{
	public class XPathUtil
	{
		public static XPathNavigator Load(string xml)
		{
            XmlDocument doc = XmlStringUtil.LoadAndRemoveNamespace(xml);
			return doc.CreateNavigator();
		}

        public static XPathNavigator GoTo(XPathNavigator start, string path)
		{
			XPathNodeIterator i = start.Select(path);
			if (!i.MoveNext()) return null;
			return i.Current;
		}

		public static string GetString(XPathNavigator start, string path)
		{
			if (start == null) return null;
			XPathNodeIterator i = start.Select(path);
			if (!i.MoveNext()) return null;
			// A navigator's ToString is its string value, so for an element this is the text of
			// all its descendants joined together.
			return i.Current.ToString();
		}

		public static int? GetInt(XPathNavigator start, string path)
		{
			string i = GetString(start, path);
			if (i == null) return null;
			// int.Parse uses the current culture and throws on text such as "1.5"; only a missing
			// node gives null.
			return int.Parse(i);
		}

		public static double? GetDouble(XPathNavigator start, string path)
		{
			string i = GetString(start, path);
			if (i == null) return null;
			// The invariant culture makes "1.5" parse as 1.5 whatever the machine's locale.
			return double.Parse(i, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static bool GetBool(XPathNavigator start, string path)
		{
			string i = GetString(start, path);
			bool tmpbool;
			// bool.TryParse accepts "true" or "false" in any case; "1", a missing node or other
			// text all give false, so absence and false look the same.
			if (bool.TryParse(i, out tmpbool))
				return tmpbool;
			else
				return false;
		}

		public static string Extract(string xml, string path)
		{
			return GetString(Load(xml), path);
		}

        public static string GetLastChildElement(XPathNavigator navigator, string query, string innerNode)
        {
            // Only matches that have the inner node count; with none, the result is null.
            var nodes = GetChildNodeValues(navigator, query, innerNode);
            return nodes.LastOrDefault();
        }

        public static List<string> GetChildNodeValues(XPathNavigator navigator, string query, string innerNode)
        {
            var nodes = new List<string>();
            var nodeIterator = navigator.Select(query);
            foreach (XPathNavigator node in nodeIterator)
            {
                // Only the first inner match per node is taken, and nodes without one are skipped,
                // so the list can be shorter than the query result.
                var innerNodeNav = node.SelectSingleNode(innerNode);

                if (innerNodeNav != null)
                {
                    nodes.Add(innerNodeNav.InnerXml);
                }
            }
            return nodes;
        }

        public static List<string> GetChildNodeValues(XPathNavigator navigator, string query)
        {
            var nodes = new List<string>();
            var nodeIterator = navigator.Select(query);
            foreach (XPathNavigator node in nodeIterator)
            {
                if (node != null)
                {
                    // InnerXml keeps child element markup, not just text.
                    nodes.Add(node.InnerXml);
                }
            }
            return nodes;
        }
	}
}
