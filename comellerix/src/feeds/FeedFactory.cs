using System;
using System.Xml;
using com.ellerix.networking;

namespace com.ellerix.feeds {
    /// <summary>
    /// Tells from a document's root element which feed it is.
    /// </summary>
    public class FeedFactory {
        /// <summary>
        /// Returns an RSS, Atom or OPML feed, or null for anything else, text that is not XML
        /// included.
        /// </summary>
        public static Feed create(URL url, String text) {
            XmlDocument doc = new XmlDocument();

            try {
                doc.LoadXml(text.Trim().TrimStart('\uFEFF'));
            } catch (XmlException) {
                return null;
            }
            switch (doc.DocumentElement.LocalName) {
                case "rss":
                case "RDF":
                    return new RSS(url, doc);
                case "feed":
                    return new Atom(url, doc);
                case "opml":
                    return new OPML(url, doc);
                default:
                    return null;
            }
        }
    }
}
