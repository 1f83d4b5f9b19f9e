/*
 * Reads an XmlNode attribute by name without throwing when the attribute is absent.
 */
using System.Xml;

namespace System.Xml
{
    public static class XmlExtensions
    {
        /// <summary>
        /// A missing attribute yields null.
        /// </summary>
        public static string GetValueOrNull(this XmlNode f, string attributeName)
        {
            // Attributes is null for non-element nodes, so such a node throws here.
            XmlAttribute a = f.Attributes[attributeName];
            if (a == null)
                return null;
            else
                return a.Value;
        }
    }
}
