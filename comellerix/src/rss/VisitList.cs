/*
 * Declares the decision a VisitList makes for a URL, along with its XML save and load. It also
 * declares enums for purge algorithms, content kinds, and which descriptions to index.
 */
using System.Xml;
using com.ellerix.networking;
using com.ellerix.engine;

namespace com.ellerix.rss {
    public enum CanVisit {
        ContentHandled,
        HandleContent,
        DoNotHandle
    }
    public interface VisitList {
        CanVisit canVisit(FileManipulation fileManip, Site site, URL url);
        void save(XmlDocument doc, XmlNode root);
        void load(XmlNode node);
    }
    enum PurgeAlgorithm {
        ItemCount,
        ItemDiff,
        NotUpdatedItems
    }
    public enum ContentType {
        UNKNOWN,
        HTML,
        RSS,
        ATOM,
        OPML
    }
    public enum IndexDescriptions {
        NONE,
        BOTH,
        NEW,
        OLD
    }
}
