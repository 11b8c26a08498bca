// Stand-in for the CsQuery package, which the registry does not serve: only the members Lief
// calls, with parsing and CSS selection handed on to AngleSharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;

namespace CsQuery
{
    /// <summary>
    /// A selection of elements from one parsed HTML document.
    /// </summary>
    public class CQ : IEnumerable<IDomObject>
    {
        private readonly IParentNode root;
        private readonly List<DomObject> elements;

        /// <summary>
        /// Parses a whole HTML document; the selection is its root element.
        /// </summary>
        public CQ(string html)
        {
            IDocument document = new HtmlParser().ParseDocument(html ?? "");
            root = document;
            elements = new List<DomObject> { new DomObject(document.DocumentElement) };
        }

        private CQ(IParentNode root, IEnumerable<DomObject> elements)
        {
            this.root = root;
            this.elements = elements.ToList();
        }

        /// <summary>
        /// Fetches the page at url and parses it.
        /// </summary>
        public static CQ CreateFromUrl(string url)
        {
            using (WebClient client = new WebClient())
            {
                return new CQ(client.DownloadString(url));
            }
        }

        /// <summary>
        /// Every element of the document that matches the CSS selector. An invalid selector throws
        /// ArgumentException.
        /// </summary>
        public CQ Select(string selector)
        {
            try
            {
                return new CQ(root, root.QuerySelectorAll(selector).Select(element => new DomObject(element)));
            }
            catch (DomException e)
            {
                throw new ArgumentException($"Invalid selector \"{selector}\": {e.Message}", e);
            }
        }

        public CQ this[string selector] => Select(selector);

        public IDomObject this[int index] => elements[index];

        public int Length => elements.Count;

        public CQ First()
        {
            return new CQ(root, elements.Take(1));
        }

        /// <summary>
        /// The text of every selected element, children included.
        /// </summary>
        public string Text()
        {
            return string.Concat(elements.Select(domObject => domObject.Element.TextContent));
        }

        public IEnumerator<IDomObject> GetEnumerator()
        {
            return elements.Cast<IDomObject>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class DomObject : IDomObject
        {
            public DomObject(IElement element)
            {
                Element = element;
            }

            public IElement Element { get; }

            public IAttributeCollection Attributes => new AttributeCollection(Element);

            public string InnerText =>
                string.Concat(Element.ChildNodes.Where(node => node.NodeType == NodeType.Text).Select(node => node.TextContent));

            public string GetAttribute(string name)
            {
                return Element.GetAttribute(name);
            }

            public bool HasAttribute(string name)
            {
                return Element.HasAttribute(name);
            }

            public CQ Cq()
            {
                return new CQ(Element, new[] { this });
            }
        }

        private class AttributeCollection : IAttributeCollection
        {
            private readonly IElement element;

            public AttributeCollection(IElement element)
            {
                this.element = element;
            }

            public string this[string name] => element.GetAttribute(name);
        }
    }
}
