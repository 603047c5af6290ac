using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using log4net;
using com.ellerix.feeds;
using com.ellerix.networking;

namespace com.ellerix.rss {
    /// <summary>
    /// The list of sites, kept in Sites.xml in the working directory.
    /// </summary>
    public class Sites {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private List<Site> sites = new List<Site>();

        /// <summary>
        /// Loads Sites.xml from the working directory; with none there the list is empty.
        /// </summary>
        public Sites() {
            if (System.IO.File.Exists(getFilename())) {
                XmlDocument doc = new XmlDocument();

                doc.Load(getFilename());
                foreach (XmlNode node in doc.DocumentElement.ChildNodes) {
                    if (node is XmlElement && node.LocalName.Equals("site")) {
                        sites.Add(new Site(node as XmlElement));
                    }
                }
            }
        }

        private static String getFilename() {
            return RSSConfig.getWorkingDirectory() + "\\Sites.xml";
        }

        public List<Site> getSites() {
            return sites;
        }

        /// <summary>
        /// The site with this URL, or null.
        /// </summary>
        public Site getSite(String url) {
            foreach (Site site in sites) {
                if (site.getURL().Equals(url)) {
                    return site;
                }
            }
            return null;
        }

        public void add(Site site) {
            sites.Add(site);
            saveSites();
        }

        public void saveSites() {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("sites");

            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            doc.AppendChild(root);
            foreach (Site site in sites) {
                root.AppendChild(site.toXml(doc));
            }
            doc.Save(getFilename());
        }

        /// <summary>
        /// Adds a site, with RSSConfig's defaults, for each outline with a feed URL, those inside
        /// folder outlines too, and returns how many outlines it ignored because their site
        /// already existed or they had no feed URL.
        /// </summary>
        public int importOPML(URL url) {
            XmlDocument doc = new XmlDocument();

            doc.LoadXml(HTTP.create(null, url).get());
            int ignored = 0;
            foreach (Outline outline in new OPML(url, doc)) {
                ignored += importOutline(outline);
            }
            saveSites();
            return ignored;
        }

        private int importOutline(Outline outline) {
            int ignored = 0;

            if (outline.getXmlUrl() == null) {
                if (!outline.hasChildren()) {
                    log.Info("Ignoring outline without a feed: " + outline.getText());
                    return 1;
                }
                foreach (Outline child in outline) {
                    ignored += importOutline(child);
                }
                return ignored;
            }
            String feed = outline.getXmlUrl().ToString();
            if (getSite(feed) != null) {
                log.Info("Ignoring outline of an existing site: " + feed);
                return 1;
            }
            Site site = new Site(feed);
            site.setTitle(outline.getTitle().Length != 0 ? outline.getTitle() : outline.getText());
            sites.Add(site);
            return ignored;
        }

        /// <summary>
        /// One outline per site, its feed URL and title.
        /// </summary>
        public XmlDocument toOPML() {
            List<Outline> outlines = new List<Outline>();

            foreach (Site site in sites) {
                outlines.Add(new Outline(site.getTitle(), site.getTitle(), "", "rss", null, null, new URL(site.getURL()), null));
            }
            return new OPML("ReallySimpleSnagger", outlines).toXml();
        }
    }
}
