/*
 * Builds and queries XmlDocument nodes: creates an element holding text or one child node, and
 * finds the first element with a given tag name.
 */
using System.Xml;

namespace QuameLor.Core.ClassExtensions
{
    public static class XmlDocumentExtension
    {
        public static XmlElement CreateElementWithValue(this XmlDocument xDoc, string name, string value)
        {
            var el = xDoc.CreateElement(name);
            // InnerText stores the value as escaped text, so any markup inside it is not parsed.
            el.InnerText = value;
            return el;
        }
        public static XmlElement CreateElementWithChild(this XmlDocument xDoc, string name, XmlNode child)
        {
            var el = xDoc.CreateElement(name);
            // The child must belong to xDoc, or AppendChild throws.
            el.AppendChild(child);
            return el;
        }

        public static XmlElement GetFirstChildWithName(this XmlDocument xDoc, string name)
        {
            // A null document, no match, or a first match that is not an element gives null; the
            // match can be at any depth.
            var s = xDoc?.GetElementsByTagName(name);
            if (!Util.IsNullOrEmpty(s))
                return s[0] as XmlElement;
            return null;
        }
    }
}
