/*
 * Two XML helpers. One parses XML text and renames every element and attribute to its local name,
 * dropping namespace declarations, and then returns the result as an XmlDocument. The other reads
 * an embedded resource as text.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Sellano.Common
{
    public class XmlStringUtil
    {
        /// <summary>
        /// Loads an xml text into a document whose elements and attributes have no namespace
        /// </summary>
        public static XmlDocument LoadAndRemoveNamespace(string xml)
        {
            XDocument xdoc = XDocument.Parse(xml);
            // Descendants of the document include the root element, so every element is renamed.
            foreach (XElement element in xdoc.Descendants())
            {
                // Assigning the local name moves the element into no namespace.
                element.Name = element.Name.LocalName;
                // Namespace declarations are dropped, and prefixed attributes keep only their
                // local name, so xsi:type becomes type.
                var attributes = element.Attributes()
                    .Where(a => !a.IsNamespaceDeclaration)
                    .Select(a => new XAttribute(a.Name.LocalName, a.Value))
                    .ToList();
                element.ReplaceAttributes(attributes);
            }
            var doc = new XmlDocument();
            // The cleaned XDocument is read into an XmlDocument through a reader.
            using (XmlReader reader = xdoc.CreateReader())
            {
                doc.Load(reader);
            }
            return doc;
        }

        /// <summary>
        /// Returns the text of a resource embedded in an assembly
        /// </summary>
        public static string LoadResourceFromBinary(string name, Assembly assembly)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                // GetManifestResourceStream gives null when the assembly has no resource with that
                // exact manifest name.
                if (stream == null)
                {
                    throw new FileNotFoundException("Resource not found: " + name);
                }
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
