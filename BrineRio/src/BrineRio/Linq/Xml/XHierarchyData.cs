using System.Web;
using System.Linq;
using System.Xml.Linq;
using System.Web.UI;

namespace BrineRio.Linq.Xml
{
    /// <summary>
    /// Implements the <see cref="IHierarchyData"/> interface for support by System.Web.UI.WebControls.TreeView.
    /// </summary>
    public class XHierarchyData : IHierarchyData
    {
        /// <summary>
        /// Gets or sets the <see cref="XElement"/> instance containing the enumerated item.
        /// </summary>
        /// <value>The node.</value>
        public XElement Node { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="XHierarchyData"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        public XHierarchyData(XElement node)
        {
            this.Node = node;
        }

        #region IHierarchyData Members

        /// <summary>
        /// Returns an enumerator for traversing the child data items of this data item, if there can be child data items.
        /// </summary>
        /// <returns>
        /// An enumerator for traversing the child data items of this data item, if there can be child data items.
        /// </returns>
        public IHierarchicalEnumerable GetChildren()
        {
            // Children are the direct child elements of this node, wrapped by a new enumerable on
            // every call.
            return new XHierarchicalEnumerable(this.Node);
        }

        /// <summary>
        /// Returns an enumerator for traversing the parent data item of this data item, if there can be a parent data item.
        /// </summary>
        /// <returns>
        /// An enumerator for traversing the parent data item of this data item, if there can be a parent data item.
        /// </returns>
        public IHierarchyData GetParent()
        {
            return this.Node.Parent == null ? null : new XHierarchyData(this.Node.Parent);
        }

        /// <summary>
        /// Gets a value that indicates whether a hierarchy data item has one or more child data items.
        /// </summary>
        /// <value></value>
        /// <returns>true if the data item has one or more child data items; otherwise, false.
        /// </returns>
        public bool HasChildren
        {
            get
            {
                // Only child elements count, so text, comments and attributes never make a node
                // expandable.
                return this.Node.Elements().Count() > 0;
            }
        }

        /// <summary>
        /// Gets the hierarchy data item as an object.
        /// </summary>
        /// <value></value>
        /// <returns>The data item as an object. This can be null if there is no data item.
        /// </returns>
        public object Item
        {
            get
            {
                // The TreeView receives the XElement itself as the data item.
                return this.Node;
            }
        }

        /// <summary>
        /// Gets the path to a data item, relative to its parent.
        /// </summary>
        /// <value></value>
        /// <returns>The path to a data item, relative to its parent.
        /// </returns>
        public string Path
        {
            get
            {
                // Ancestors come nearest first and are reversed so the path runs from the root
                // down, e.g. "/catalog/book[2]/title[1]".
                return
                    string.Concat(
                        string.Concat(this.Node.Ancestors().Select(s => GetRelativePath(s)).Reverse()),
                        GetRelativePath(this.Node)
                    );
            }
        }

        /// <summary>
        /// Gets the type of the current data item.
        /// </summary>
        /// <value></value>
        /// <returns>The type of the current data item.
        /// </returns>
        public string Type
        {
            get
            {
                // This is the CLR type name, e.g. "XElement", not the element's XML name.
                return this.Node.GetType().Name;
            }
        }

        #endregion

        /// <summary>
        /// Gets the relative path.
        /// </summary>
        /// <param name="container">The node.</param>
        /// <returns>The relative xpath for the specified node.</returns>
        private string GetRelativePath(XElement container)
        {
            // The root gets -1 so its step carries no index. Other positions are 1-based among the
            // preceding sibling elements of the same name, as in xpath: the second book gets [2].
            int position = (container.Parent == null) ? -1 : container.ElementsBeforeSelf(container.Name).Count() + 1;

            // Elements without a namespace, or in a default namespace with no prefix, use the bare
            // local name; otherwise the in-scope prefix is put in front, as in "x:item".
            XNamespace ns = container.Name.Namespace;
            string name;

            // Handling namespace
            if (ns == null || ns == XNamespace.None)
                name = container.Name.LocalName;
            else
            {
                string prefix = container.GetPrefixOfNamespace(ns);
                name = (prefix == null ? "" : prefix + ":") + container.Name.LocalName;
            }

            // e.g. a root "catalog" yields "/catalog", and a child at position 2 yields
            // "/book[2]".
            return position == -1 ? "/" + name : string.Format("/{0}[{1}]", name, position.ToString());
        }
    }
}
