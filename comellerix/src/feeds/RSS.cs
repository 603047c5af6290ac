/*
 * Reads an RSS document into the ItemFeed fields, gathering item elements both from inside the
 * channel and from the root itself, in document order.
 */
using System;
using System.Xml;
using com.ellerix.engine;
using com.ellerix.networking;

namespace com.ellerix.feeds {
    /// <summary>
    /// An RSS feed: 0.9x and 2.0 keep their items inside the channel, 1.0 (RDF) beside it.
    /// </summary>
    public class RSS : ItemFeed {
        public RSS(URL documentURL, XmlDocument doc) : base(documentURL, null) {
            XmlElement root = doc.DocumentElement;

            // An RDF root means 1.0; otherwise the version attribute names it, e.g. version="2.0"
            // gives "RSS 2.0".
            type = root.LocalName.Equals("RDF") ? "RSS 1.0" : "RSS " + XML.getAttribute(root, "version");
            foreach (XmlNode node in root.ChildNodes) {
                // No element check is needed here: text and other nodes go to addItem, which
                // returns at once for anything that is not an item element.
                if (node.LocalName.Equals("channel")) {
                    title = childText(node, "title");
                    description = childText(node, "description");
                    foreach (XmlNode child in node.ChildNodes) {
                        addItem(child);
                    }
                } else {
                    addItem(node);
                }
            }
        }

        private void addItem(XmlNode node) {
            if (!(node is XmlElement) || !node.LocalName.Equals("item")) {
                return;
            }
            URL enclosure = null;

            foreach (XmlNode child in node.ChildNodes) {
                // When an item has several enclosure elements, the last one wins.
                if (child is XmlElement && child.LocalName.Equals("enclosure")) {
                    enclosure = makeURL(XML.getAttribute(child, "url"));
                }
            }
            String link = childText(node, "link");
            // The guid is used as the page only when there is no link. If there is neither, the
            // empty text is passed to makeURL as it stands.
            if (link.Length == 0) {
                link = childText(node, "guid");
            }
            items.Add(new Item(childText(node, "title"), makeURL(link), childText(node, "description"), enclosure));
        }
    }
}
