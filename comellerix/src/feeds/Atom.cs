/*
 * Reads an Atom document into the ItemFeed fields: a type string, the feed title and description,
 * and one Item per top-level entry element, in document order.
 */
using System;
using System.Xml;
using com.ellerix.engine;
using com.ellerix.networking;

namespace com.ellerix.feeds {
    /// <summary>
    /// An Atom feed, 0.3 or 1.0; each entry's page is its alternate link and its enclosure the
    /// link with rel="enclosure".
    /// </summary>
    public class Atom : ItemFeed {
        public const String Atom10 = "http://www.w3.org/2005/Atom";

        public Atom(URL documentURL, XmlDocument doc) : base(documentURL, null) {
            XmlElement root = doc.DocumentElement;

            // Atom 1.0 is recognised by its namespace; otherwise the root's version attribute is
            // used, e.g. version="0.3" gives "Atom 0.3".
            type = root.NamespaceURI.Equals(Atom10) ? "Atom 1.0" : "Atom " + XML.getAttribute(root, "version");
            title = childText(root, "title");
            description = childText(root, "subtitle");
            // Atom 1.0 calls the feed description subtitle and 0.3 calls it tagline, so the second
            // is read only when the first is empty.
            if (description.Length == 0) {
                description = childText(root, "tagline");
            }
            foreach (XmlNode entry in root.ChildNodes) {
                if (entry is XmlElement && entry.LocalName.Equals("entry")) {
                    addEntry(entry);
                }
            }
        }

        private void addEntry(XmlNode entry) {
            URL page = null, enclosure = null;

            foreach (XmlNode child in entry.ChildNodes) {
                if (child is XmlElement && child.LocalName.Equals("link")) {
                    String rel = XML.getAttribute(child, "rel");

                    // A later enclosure link replaces an earlier one, while only the first link
                    // with no rel or rel="alternate" becomes the page.
                    if (rel.Equals("enclosure")) {
                        enclosure = makeURL(XML.getAttribute(child, "href"));
                    } else if ((rel.Length == 0 || rel.Equals("alternate")) && page == null) {
                        page = makeURL(XML.getAttribute(child, "href"));
                    }
                }
            }
            // The summary is preferred; the content text is used only when the summary is empty.
            String summary = childText(entry, "summary");
            if (summary.Length == 0) {
                summary = childText(entry, "content");
            }
            items.Add(new Item(childText(entry, "title"), page, summary, enclosure));
        }
    }
}
