using System.Xml;

namespace System.Xml
{
    public static class XmlExtensions
    {
        /// <summary>
        /// A missing attribute yields an empty string, not null.
        /// </summary>
        public static string GetValueOrNull(this XmlNode f, string attributeName)
        {
            XmlAttribute a = f.Attributes[attributeName];
            if (a == null)
                return "";
            else
                return a.Value;
        }
    }
}
