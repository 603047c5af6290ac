using System;
using System.Collections.Generic;
using System.Xml;
using com.ellerix.engine;
using com.ellerix.networking;

namespace com.ellerix.feeds {
    /// <summary>
    /// A feed made of items, as RSS and Atom are; the subclasses fill the fields from the document.
    /// </summary>
    public abstract class ItemFeed : Feed {
        protected URL documentURL;
        protected String title = "";
        protected String description = "";
        protected String type;
        protected List<Item> items = new List<Item>();

        protected ItemFeed(URL documentURL, String type) {
            this.documentURL = documentURL;
            this.type = type;
        }

        public String getTitle() { return title; }
        public String getDescription() { return description; }
        public String getType() { return type; }
        public int getNumberOfItems() { return items.Count; }
        public List<Item> getItems() { return items; }

        /// <summary>
        /// The text of the first child element with the given local name, or "" when none.
        /// </summary>
        protected static String childText(XmlNode parent, String name) {
            foreach (XmlNode child in parent.ChildNodes) {
                if (child is XmlElement && child.LocalName.Equals(name)) {
                    return XML.getTextChild(child).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// Resolves a link against the document's URL; an empty or unusable link gives null.
        /// </summary>
        protected URL makeURL(String link) {
            if (link == null || link.Trim().Length == 0) {
                return null;
            }
            try {
                return documentURL == null ? new URL(link) : documentURL.makeReference(link);
            } catch (MalformedURLException) {
                return null;
            }
        }
    }
}
