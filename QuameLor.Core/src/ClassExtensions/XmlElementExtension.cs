/*
 * Reads values from XmlElement nodes. It finds descendant elements by tag name, parses inner text
 * or attributes into int, bool and DateTime with fallbacks, and maps an element tree onto .NET
 * objects. DeserializeTo works recursively: nullable and value types go through
 * Util.ValueTypeFromString, strings take the text, arrays take one item per child node, and
 * classes get each writable public property filled from the child element with the same name.
 */
using System;
using System.Xml;
using System.Reflection;
using QuameLor.Core.Logging;

namespace QuameLor.Core.ClassExtensions
{
    public static class XmlElementExtension
    {
        /// <summary>
        /// GetElementsByTagName searches all descendants in document order, not just direct
        /// children, so a deeper element can be the first match.
        /// </summary>
        public static XmlElement GetFirstChildWithName(this XmlElement el, string childName)
        {
            var nl = el.GetElementsByTagName(childName);
            if (nl == null || nl.Count == 0)
                return null;
            return nl[0] as XmlElement;
        }

        public static string GetTextOfFirstNodeWithName(this XmlElement el, string name)
        {
            var nl = el.GetElementsByTagName(name);
            if (nl != null && nl.Count > 0)
            {
                return ((XmlElement)nl.Item(0)).InnerText;
            }

            return null;
        }

        public static DateTime? GetDateTimeValue(this XmlElement el)
        {
            // TryParse uses the current culture, so the same text can parse differently on another
            // machine; text that cannot be parsed gives null.
            if (DateTime.TryParse(el.InnerText, out var parsedDate))
                return parsedDate;
            return null;
        }

        public static int GetIntValue(this XmlElement el, int defaultValue = 0)
        {
            if (int.TryParse(el.InnerText, out var parsedInt))
                return parsedInt;
            return defaultValue;
        }

        public static bool GetBoolValue(this XmlElement el, bool defaultValue = false)
        {
            if (bool.TryParse(el.InnerText, out var parsedBool))
                return parsedBool;
            return defaultValue;
        }

        /// <summary>
        /// A missing attribute reads as an empty string, which fails to parse and yields
        /// defaultValue, as does any text that is not a whole int.
        /// </summary>
        public static int GetIntAttribute(this XmlElement el, string attrName, int defaultValue = 0)
        {
            if (int.TryParse(el.GetAttribute(attrName), out var parsedInt))
                return parsedInt;
            return defaultValue;
        }

        public static bool GetBoolAttribute(this XmlElement el, string attrName, bool defaultValue = false)
        {
            if (bool.TryParse(el.GetAttribute(attrName), out var parsedBool))
                return parsedBool;
            return defaultValue;
        }

        public static DateTime GetDateTimeAttribute(this XmlElement el, string attrName,
            DateTime defaultValue = default)
        {
            if (DateTime.TryParse(el.GetAttribute(attrName), out var parsedDateTime))
                return parsedDateTime;
            return defaultValue;
        }

        public static object DeserializeTo(this XmlElement el, Type type, int debugLogLevel = 0)
        {
            if (el == null)
                return null;
            var underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null)
                return Util.ValueTypeFromString(underlyingType, el.InnerText);
            if (type.IsValueType)
                return Util.ValueTypeFromString(type, el.InnerText);
            if (type == typeof(string))
                return el.InnerText;
            if (type.IsArray)
            {
                var elType = type.GetElementType();
                // A byte array is read from one base64 string rather than from child elements.
                if (elType == typeof(byte))
                    return Convert.FromBase64String(el.InnerText);
                var nl = el.ChildNodes;
                if (nl != null)
                {
                    var arrayInstance = Array.CreateInstance(elType, nl.Count);
                    for (var i = 0; i < nl.Count; i++)
                    {
                        // Every child node takes a slot. A text or comment child casts to null,
                        // deserializes to null and leaves its slot at the element type's default.
                        // For example, <a><x>1</x><x>2</x></a> read as int[] gives [1, 2],
                        // whatever the child names are.
                        var arrayElement = (nl?.Item(i)) as XmlElement;
                        var deserializedElement = arrayElement.DeserializeTo(elType, debugLogLevel + 1);
                        if (deserializedElement != null)
                            arrayInstance.SetValue(deserializedElement, i);
                    }

                    return arrayInstance;
                }
            }
            else if (type.IsClass)
            {
                // The class needs a public parameterless constructor; a failure here happens
                // outside the per-property try block, so it reaches the caller.
                var res = Activator.CreateInstance(type);
                foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    try
                    {
                        if (!prop.CanWrite)
                            continue;
                        // The lookup searches all descendants, so a same-named element nested
                        // deeper can supply the value.
                        var subEl = el.GetFirstChildWithName(prop.Name);
                        if (subEl == null)
                            continue;
                        prop.SetValue(res, subEl.DeserializeTo(prop.PropertyType, debugLogLevel + 1),
                            new object[] { });
                    }
                    catch (Exception e)
                    {
                        Logger.Log(
                            $"Failed to deserialize property {prop.Name} for {type.FullName}: {e}");
                    }

                return res;
            }

            // Reached for types that are neither value types, strings, arrays nor classes, such as
            // interfaces, and for arrays whose child node list is null.
            return null;
        }
    }
}
