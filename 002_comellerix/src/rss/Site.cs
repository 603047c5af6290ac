using System;
using System.Xml;
using com.ellerix.engine;
using com.ellerix.networking;

namespace com.ellerix.rss {
    /// <summary>
    /// One site of the list: its URL and the settings it is downloaded with. A new site takes the
    /// defaults kept in RSSConfig.
    /// </summary>
    public class Site {
        private String url;
        private String title = "";
        private int maximumPagesToKeep;
        private bool generateRSS;
        private bool saveEnclosures;
        private IndexDescriptions descriptionInIndex;
        private long lastModificationTime = 0;

        /// <summary>
        /// The URL is not checked here; "" makes the blank site of a new editor.
        /// </summary>
        public Site(String url) {
            this.url = url;
            maximumPagesToKeep = RSSConfig.getMaximumPagesToKeep();
            generateRSS = RSSConfig.getGenerateRSS();
            saveEnclosures = RSSConfig.getSaveEnclosures();
            descriptionInIndex = RSSConfig.getDescriptionInIndex();
        }

        /// <summary>
        /// Reads a site as toXml wrote it.
        /// </summary>
        public Site(XmlElement element) : this(XML.getAttribute(element, "url")) {
            title = XML.getAttribute(element, "title");
            maximumPagesToKeep = int.Parse(XML.getAttribute(element, "maximumPagesToKeep"));
            generateRSS = bool.Parse(XML.getAttribute(element, "generateRSS"));
            saveEnclosures = bool.Parse(XML.getAttribute(element, "saveEnclosures"));
            descriptionInIndex = IndexDescriptionsUtilities.fromString(XML.getAttribute(element, "descriptionInIndex"));
            lastModificationTime = long.Parse(XML.getAttribute(element, "lastModificationTime"));
        }

        public XmlElement toXml(XmlDocument doc) {
            XmlElement element = doc.CreateElement("site");

            element.SetAttribute("url", url);
            element.SetAttribute("title", title);
            element.SetAttribute("maximumPagesToKeep", "" + maximumPagesToKeep);
            element.SetAttribute("generateRSS", "" + generateRSS);
            element.SetAttribute("saveEnclosures", "" + saveEnclosures);
            element.SetAttribute("descriptionInIndex", IndexDescriptionsUtilities.toString(descriptionInIndex));
            element.SetAttribute("lastModificationTime", "" + lastModificationTime);
            return element;
        }

        public String getURL() { return url; }

        /// <summary>
        /// Throws MalformedURLException, leaving the URL as it was, when the text is no URL.
        /// </summary>
        public void setURL(String text) {
            url = new URL(text).ToString();
        }

        /// <summary>
        /// The URL stands for the title while none is set.
        /// </summary>
        public String getTitle() {
            return title.Length == 0 ? url : title;
        }

        public void setTitle(String title) { this.title = title == null ? "" : title.Trim(); }
        public int getMaximumPagesToKeep() { return maximumPagesToKeep; }
        public void setMaximumPagesToKeep(int max) { maximumPagesToKeep = max; }
        public bool shouldGenerateRSS() { return generateRSS; }
        public void setGenerateRSS(bool generate) { generateRSS = generate; }
        public bool shouldSaveEnclosures() { return saveEnclosures; }
        public void setSaveEnclosures(bool save) { saveEnclosures = save; }
        public IndexDescriptions getDescriptionInIndex() { return descriptionInIndex; }
        public void setDescriptionInIndex(IndexDescriptions desc) { descriptionInIndex = desc; }
        public long getLastModificationTime() { return lastModificationTime; }
    }
}
