using System.Xml.Linq;
using System.Web.UI;
using System.Collections;

namespace BrineRio.Linq.Xml
{
    /// <summary>
    /// Exposes the direct child elements of one element as a level of hierarchical data for a
    /// TreeView.
    /// </summary>
    public class XHierarchicalEnumerable : IHierarchicalEnumerable
    {
        /// <summary>
        /// Gets or sets the root, on which this implementation
        /// operates.
        /// </summary>
        /// <value>The root.</value>
        public XElement Root { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="XHierarchicalEnumerable"/> class.
        /// </summary>
        /// <param name="root">The root.</param>
        public XHierarchicalEnumerable(XElement root)
        {
            // From the XDocument constructor this is the document's root element, so the document
            // node itself never appears as an item.
            this.Root = root;
        }

        /// <summary>
        /// Initializes a new instance of the class with the specified <see cref="XDocument"/>
        /// </summary>
        /// <param name="document">The document.</param>
        public XHierarchicalEnumerable(XDocument document)
            : this(document.Root)
        {
        }

        #region IHierarchicalEnumerable Members

        /// <summary>
        /// Gets an interface used to navigate through a hierarchical data structure using a common interface.
        /// </summary>
        /// <param name="enumeratedItem">The object for the hierarchical navigation.</param>
        /// <returns>
        /// An object used to navigate through a hierarchical data structure.
        /// </returns>
        public IHierarchyData GetHierarchyData(object enumeratedItem)
        {
            // Any item that is not an XElement gets null instead of hierarchy data.
            XElement model = enumeratedItem as XElement;

            if (model != null)
                return new XHierarchyData(model);

            return null;
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            // Only direct child elements are enumerated and text nodes are skipped. Deeper levels
            // come from each item's GetChildren.
            return this.Root.Elements().GetEnumerator();
        }

        #endregion
    }
}
