using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using log4net;
using com.ellerix.feeds;
using com.ellerix.networking;
using com.ellerix.rss.activesync;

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

        public SiteRefs getSiteReferences() {
            return new SiteRefs(sites);
        }

        /// <summary>
        /// Updates every site and writes the root index. A running sync service is told that the
        /// update starts and when it has finished; a site that fails is logged and the others still
        /// update. deinitialize comes last, even after a failure.
        /// </summary>
        public void update(UpdateProgress progress) {
            UpdateNotification notify = CORBA.getUpdateNotification();

            notify.startingUpdate();
            try {
                progress.initialize(this);
                foreach (Site site in sites) {
                    progress.starting(site);
                    try {
                        site.update(progress, getSiteReferences());
                    } catch (Exception e) {
                        log.Error("Unable to update " + site.getURL() + ": " + e.Message, e);
                    }
                    progress.completed(site);
                }
                saveSites();
                writeIndex();
            } finally {
                notify.finishedUpdate();
                progress.deinitialize();
            }
        }

        /// <summary>
        /// The root index.html, linking the index page of each site that has one, the most recently
        /// changed first.
        /// </summary>
        private void writeIndex() {
            FileManipulation files = new FilesystemManipulation();
            List<Site> sorted = sites.FindAll(delegate(Site site) { return files.exists(site.getIndexFile()); });
            System.Text.StringBuilder page = new System.Text.StringBuilder();

            sorted.Sort(new LastModificationSiteSorter());
            page.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">"
                + "<title>ReallySimpleSnagger</title></head><body><h1>ReallySimpleSnagger</h1>\n<ul>\n");
            foreach (Site site in sorted) {
                page.Append("<li><a href=\"").Append(site.getIndexFile().Replace('\\', '/')).Append("\">")
                    .Append(System.Net.WebUtility.HtmlEncode(site.getTitle())).Append("</a></li>\n");
            }
            page.Append("</ul></body></html>\n");
            files.write("index.html", page.ToString());
        }

        /// <summary>
        /// Removes the site, purging its content first when asked, and saves.
        /// </summary>
        public void remove(Site site, bool purge) {
            if (purge) {
                site.purgeAllItems(getSiteReferences());
            }
            sites.Remove(site);
            saveSites();
        }

        public void purgeAllSites() {
            foreach (Site site in sites) {
                site.purgeAllItems(getSiteReferences());
            }
            saveSites();
        }

        /// <summary>
        /// Drops each item whose saved file is missing, so the next update fetches it again, and
        /// saves.
        /// </summary>
        public void verifyReferencesAgainstDisk() {
            int dropped = 0;

            foreach (Site site in sites) {
                dropped += site.verifyReferences();
            }
            log.Info("Verified the references of " + sites.Count + " sites; " + dropped + " items had lost their files.");
            saveSites();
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
