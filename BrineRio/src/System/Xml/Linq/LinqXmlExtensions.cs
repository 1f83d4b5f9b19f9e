/*
 * Null-tolerant helpers for reading the attributes and child elements of LINQ to XML nodes, plus
 * wrappers that expose an element or a document as the System.Web.UI IHierarchicalEnumerable.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Linq;
using BrineRio.Linq.Xml;

namespace System.Xml.Linq
{
    public static class LinqXmlExtensions
    {
        public static string GetAttributeValue(this XElement elem, string attributeName)
        {
            if (elem == null)
                return null;
            else
            {
                // XName.Get on a plain string matches only an attribute in no namespace, unless
                // the name is written in {namespace}local form.
                XAttribute a = elem.Attribute(XName.Get(attributeName));
                return a != null ? a.Value : null;
            }
        }

        public static void RemoveAttribute(this XElement elem, string attributeName)
        {
            XAttribute a = elem.Attribute(XName.Get(attributeName));

            if (a != null)
                a.Remove();
        }

        public static string GetElementValue(this XElement elem, XName name)
        {
            // Takes the first child with that name, whose Value joins all of its descendant text;
            // a missing child gives null, while a null elem throws.
            XElement child = elem.Element(name);
            return child != null ? child.Value : null;
        }

        public static System.Web.UI.IHierarchicalEnumerable ToHierarchicalEnumerable(this XElement elem)
        {
            return new XHierarchicalEnumerable(elem);
        }

        public static System.Web.UI.IHierarchicalEnumerable ToHierarchicalEnumerable(this XDocument doc)
        {
            return new XHierarchicalEnumerable(doc);
        }

    }
}
