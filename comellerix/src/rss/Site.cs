/*
 * Holds one site's settings and the items saved from it, read from and written to a "site" element
 * by the XmlElement constructor and toXml. update fetches the URL and merges the items found with
 * the saved ones by key. It writes new pages and enclosures under content\ with names made from an
 * MD5 of their URL. It deletes the files of dropped items unless the SiteRefs says another site
 * uses them, then rewrites the site's pages under sites\. All file access goes through one shared
 * FilesystemManipulation, so every name is relative to the working directory.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using log4net;
using com.ellerix.engine;
using com.ellerix.feeds;
using com.ellerix.networking;

namespace com.ellerix.rss {
    /// <summary>
    /// One site of the list: its URL and the settings it is downloaded with. A new site takes the
    /// defaults kept in RSSConfig.
    /// </summary>
    public class Site {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// An item as it was saved: its page and enclosure files are named relative to the working
        /// directory, null when nothing was saved. isNew holds only during the update that saved it.
        /// </summary>
        class SiteItem {
            public Item item;
            public String file;
            public String enclosureFile;
            /// <summary>
            /// Set true only for an item saved in this update; cleared when an older item is
            /// matched or carried over; always false when read from XML. writeIndex uses it to pick
            /// which descriptions to show.
            /// </summary>
            public bool isNew;

            public SiteItem(Item item, bool isNew) {
                this.item = item;
                this.isNew = isNew;
            }

            /// <summary>
            /// The URL text, or the title when there is no URL, so two URL-less items with the same
            /// title count as one.
            /// </summary>
            public String getKey() {
                return item.getURL() != null ? item.getURL().ToString() : item.getTitle();
            }
        }

        private static FileManipulation files = new FilesystemManipulation();
        private List<SiteItem> items = new List<SiteItem>();
        private String url;
        private String title = "";
        private int maximumPagesToKeep;
        private bool generateRSS;
        private bool saveEnclosures;
        private IndexDescriptions descriptionInIndex;
        /// <summary>
        /// Changed only when an update saves at least one new item; 0 until then.
        /// </summary>
        private long lastModificationTime = 0;

        /// <summary>
        /// The URL is not checked here; "" makes the blank site of a new editor.
        /// </summary>
        public Site(String url) {
            this.url = url;
            // The defaults are copied now, so later changes in Properties do not affect a site
            // already made.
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
            foreach (XmlNode node in element.ChildNodes) {
                if (node is XmlElement && node.LocalName.Equals("item")) {
                    // toXml writes "" for a null URL, because "" + null is "", and makeURL turns
                    // that "" back into null.
                    SiteItem saved = new SiteItem(new Item(XML.getAttribute(node, "title"), makeURL(XML.getAttribute(node, "url")),
                        XML.getTextChild(node), makeURL(XML.getAttribute(node, "enclosure"))), false);

                    saved.file = emptyToNull(XML.getAttribute(node, "file"));
                    saved.enclosureFile = emptyToNull(XML.getAttribute(node, "enclosureFile"));
                    items.Add(saved);
                }
            }
        }

        /// <summary>
        /// A text that is not empty but cannot be parsed throws MalformedURLException from the URL
        /// constructor.
        /// </summary>
        private static URL makeURL(String text) {
            return text.Length == 0 ? null : new URL(text);
        }

        private static String emptyToNull(String text) {
            return text.Length == 0 ? null : text;
        }

        public XmlElement toXml(XmlDocument doc) {
            XmlElement element = doc.CreateElement("site");

            element.SetAttribute("url", url);
            element.SetAttribute("title", title);
            element.SetAttribute("maximumPagesToKeep", "" + maximumPagesToKeep);
            // bool prints as "True" or "False", which bool.Parse reads back.
            element.SetAttribute("generateRSS", "" + generateRSS);
            element.SetAttribute("saveEnclosures", "" + saveEnclosures);
            element.SetAttribute("descriptionInIndex", IndexDescriptionsUtilities.toString(descriptionInIndex));
            element.SetAttribute("lastModificationTime", "" + lastModificationTime);
            foreach (SiteItem saved in items) {
                XmlElement child = doc.CreateElement("item");

                child.SetAttribute("title", saved.item.getTitle());
                // "" + URL uses URL.ToString; a null URL gives "".
                child.SetAttribute("url", "" + saved.item.getURL());
                child.SetAttribute("enclosure", "" + saved.item.getEnclosureURL());
                child.SetAttribute("file", saved.file == null ? "" : saved.file);
                child.SetAttribute("enclosureFile", saved.enclosureFile == null ? "" : saved.enclosureFile);
                child.AppendChild(doc.CreateTextNode(saved.item.getDescription()));
                element.AppendChild(child);
            }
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

        /// <summary>
        /// The name a URL's content is saved under, the same whichever site refers to it.
        /// </summary>
        public static String contentFile(URL url, String extension) {
            // Names are 32 hex digits followed by the extension, e.g. "content\<32 hex>.html". The
            // extension is added as given.
            return "content\\" + hash(url.ToString()) + extension;
        }

        private static String hash(String text) {
            StringBuilder builder = new StringBuilder();

            // "x2" gives two lowercase hex digits for each of the 16 MD5 bytes.
            foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text))) {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// The site's index page, e.g. "sites\0a1b....html", relative to the working directory.
        /// </summary>
        public String getIndexFile() {
            return "sites\\" + hash(url) + ".html";
        }

        public String getRSSFile() {
            return "sites\\" + hash(url) + ".xml";
        }

        /// <summary>
        /// Compares exactly with the stored relative names, so the caller must pass the same form,
        /// e.g. "content\....html". The file must not be null.
        /// </summary>
        public bool refersTo(String file) {
            foreach (SiteItem saved in items) {
                if (file.Equals(saved.file) || file.Equals(saved.enclosureFile)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches the site: a feed gives its items, anything else is kept as one page. Items not
        /// saved before have their page, and their enclosure when enclosures are saved, fetched and
        /// saved; the newest items are kept up to the maximum, and the files of the ones dropped
        /// are deleted unless another site refers to them. Then the index page, and the RSS file
        /// when asked for, are written.
        /// </summary>
        public void update(UpdateProgress progress, SiteRefs refs) {
            // Anything thrown before the merge, a bad URL or a failed fetch, leaves items and
            // files untouched, since items is replaced only after the merge.
            URL siteURL = new URL(url);
            String text = HTTP.create(null, siteURL).get();
            // Any result that is not an ItemFeed, null included, makes the fetched text one plain
            // page.
            ItemFeed feed = FeedFactory.create(siteURL, text) as ItemFeed;
            List<Item> found = new List<Item>();

            if (feed == null) {
                // A plain page's key is the site URL, and its saved file is the text already
                // fetched (see the save call below).
                found.Add(new Item(getTitle(), siteURL, "", null));
            } else {
                found.AddRange(feed.getItems());
                // A title already set is never overwritten by the feed's.
                if (title.Length == 0) {
                    title = feed.getTitle();
                }
            }
            if (found.Count > maximumPagesToKeep) {
                // Keeps the first maximumPagesToKeep items in feed order, e.g. 25 found with a
                // maximum of 10 keeps items 0 to 9. A maximum of 0 keeps none.
                found.RemoveRange(maximumPagesToKeep, found.Count - maximumPagesToKeep);
            }
            progress.setItemCount(this, found.Count);
            List<SiteItem> kept = new List<SiteItem>();
            bool anyNew = false;

            foreach (Item item in found) {
                progress.starting(this, item);
                SiteItem saved = new SiteItem(item, true);
                // An item matches a saved one by key, compared as a linear search.
                SiteItem old = items.Find(delegate(SiteItem s) { return s.getKey().Equals(saved.getKey()); });

                if (old != null) {
                    old.isNew = false;
                    // The saved item is reused, keeping its file names, so nothing is fetched
                    // again.
                    saved = old;
                } else {
                    try {
                        // The fetched text is passed only for a plain page; for a feed item, save
                        // fetches the item's own link.
                        save(saved, feed == null ? text : null);
                        anyNew = true;
                    } catch (Exception e) {
                        log.Error("Unable to save " + item.getURL() + ": " + e.Message, e);
                        // A failed new item is left out of the list, so the next update tries it
                        // again.
                        saved = null;
                    }
                }
                // Contains keeps one entry when two found items share a key and both match the
                // same saved item.
                if (saved != null && !kept.Contains(saved)) {
                    kept.Add(saved);
                }
                progress.completed(this, item);
            }
            foreach (SiteItem old in items) {
                // Saved items the feed no longer lists fill any free places in their saved order,
                // after the ones just found. For example, with a maximum of 10 and 7 kept, the
                // first 3 such items stay and the rest are dropped.
                if (!kept.Contains(old) && kept.Count < maximumPagesToKeep) {
                    old.isNew = false;
                    kept.Add(old);
                }
            }
            // Worked out from the old list before it is replaced, then deleted afterwards.
            List<SiteItem> dropped = items.FindAll(delegate(SiteItem s) { return !kept.Contains(s); });
            items = kept;
            foreach (SiteItem old in dropped) {
                deleteFiles(old, refs);
            }
            if (anyNew) {
                lastModificationTime = Utils.currentTimeMillis();
            }
            // The index, and the RSS file when enabled, are rewritten on every update even when
            // nothing new was saved.
            writeIndex();
            if (generateRSS) {
                writeRSS();
            }
        }

        /// <summary>
        /// A failure fetching or writing the page reaches update, which drops the item. A failing
        /// enclosure is only logged, and the item is kept without it.
        /// </summary>
        private void save(SiteItem saved, String page) {
            URL link = saved.item.getURL();

            if (link != null) {
                saved.file = contentFile(link, ".html");
                files.write(saved.file, page != null ? page : HTTP.create(null, link).get());
            }
            URL enclosure = saved.item.getEnclosureURL();
            if (saveEnclosures && enclosure != null) {
                try {
                    // For example "/a/b.mp3" gives ".mp3". An extension longer than 6 characters
                    // with its dot, e.g. ".document", is dropped and the file has none.
                    String extension = System.IO.Path.GetExtension(enclosure.getPath().Replace('\\', '/'));
                    String file = contentFile(enclosure, extension.Length <= 6 ? extension : "");

                    files.write(file, HTTP.create(null, enclosure).getBinary());
                    // Set only after the write succeeds, so a failed download leaves no name to
                    // link or delete.
                    saved.enclosureFile = file;
                } catch (Exception e) {
                    log.Error("Unable to save the enclosure " + enclosure + ": " + e.Message, e);
                }
            }
        }

        private void deleteFiles(SiteItem saved, SiteRefs refs) {
            foreach (String file in new String[] { saved.file, saved.enclosureFile }) {
                // Files that are already gone are skipped.
                if (file != null && !refs.isReferencedByOthers(this, file) && files.exists(file)) {
                    files.delete(file);
                }
            }
        }

        private static String encode(String text) {
            return WebUtility.HtmlEncode(text);
        }

        private static String relative(String file) {
            // The index lives in sites\, so "../" leads back to the working directory:
            // "content\ab.html" becomes "../content/ab.html".
            return "../" + file.Replace('\\', '/');
        }

        /// <summary>
        /// Each item's title links its saved page, its enclosure is linked when saved, and its
        /// description is shown as getDescriptionInIndex says.
        /// </summary>
        private void writeIndex() {
            StringBuilder page = new StringBuilder();

            page.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"><title>")
                .Append(encode(getTitle())).Append("</title></head><body><h1>").Append(encode(getTitle())).Append("</h1>\n<ul>\n");
            foreach (SiteItem saved in items) {
                // Untitled items show their URL text, or "" when they have no URL either.
                String itemTitle = saved.item.getTitle().Length != 0 ? saved.item.getTitle() : "" + saved.item.getURL();

                page.Append("<li>");
                if (saved.file != null) {
                    page.Append("<a href=\"").Append(relative(saved.file)).Append("\">").Append(encode(itemTitle)).Append("</a>");
                } else {
                    page.Append(encode(itemTitle));
                }
                if (saved.enclosureFile != null) {
                    page.Append(" [<a href=\"").Append(relative(saved.enclosureFile)).Append("\">enclosure</a>]");
                }
                // NONE matches none of these cases, so no description is shown.
                bool show = descriptionInIndex == IndexDescriptions.BOTH
                    || (descriptionInIndex == IndexDescriptions.NEW && saved.isNew)
                    || (descriptionInIndex == IndexDescriptions.OLD && !saved.isNew);
                if (show && saved.item.getDescription().Length != 0) {
                    // The description is added without encoding, so its HTML renders as markup,
                    // while titles are encoded.
                    page.Append("<div>").Append(saved.item.getDescription()).Append("</div>");
                }
                page.Append("</li>\n");
            }
            page.Append("</ul></body></html>\n");
            files.write(getIndexFile(), page.ToString());
        }

        /// <summary>
        /// An RSS 2.0 file whose links are file:/// URLs under RSSConfig.getFeedBaseDirectory(),
        /// for an RSS reader on the device.
        /// </summary>
        private void writeRSS() {
            String baseURL = "file:///" + RSSConfig.getFeedBaseDirectory().TrimStart('/') + "/";
            XmlDocument doc = new XmlDocument();
            XmlElement rss = doc.CreateElement("rss");
            XmlElement channel = doc.CreateElement("channel");

            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            // AppendChild returns the rss element, and Attributes.Append returns the new
            // attribute, whose value is then set to "2.0".
            doc.AppendChild(rss).Attributes.Append(doc.CreateAttribute("version")).Value = "2.0";
            rss.AppendChild(channel);
            channel.AppendChild(doc.CreateElement("title")).InnerText = getTitle();
            channel.AppendChild(doc.CreateElement("link")).InnerText = baseURL + getIndexFile().Replace('\\', '/');
            channel.AppendChild(doc.CreateElement("description")).InnerText = getTitle();
            foreach (SiteItem saved in items) {
                XmlElement element = doc.CreateElement("item");

                element.AppendChild(doc.CreateElement("title")).InnerText = saved.item.getTitle();
                if (saved.file != null) {
                    element.AppendChild(doc.CreateElement("link")).InnerText = baseURL + saved.file.Replace('\\', '/');
                }
                element.AppendChild(doc.CreateElement("description")).InnerText = saved.item.getDescription();
                if (saved.enclosureFile != null) {
                    XmlElement enclosure = doc.CreateElement("enclosure");

                    enclosure.SetAttribute("url", baseURL + saved.enclosureFile.Replace('\\', '/'));
                    // The length is the byte size of the saved file, read now.
                    enclosure.SetAttribute("length", "" + files.size(saved.enclosureFile));
                    // Every enclosure gets the same generic type.
                    enclosure.SetAttribute("type", "application/octet-stream");
                    element.AppendChild(enclosure);
                }
                channel.AppendChild(element);
            }
            files.write(getRSSFile(), doc.OuterXml);
        }

        /// <summary>
        /// Removes every item, deleting each of its files that no other site refers to, with the
        /// site's index page and RSS file.
        /// </summary>
        public void purgeAllItems(SiteRefs refs) {
            List<SiteItem> purged = items;

            // The list is replaced before the deletions, so this site holds no items while they
            // run.
            items = new List<SiteItem>();
            foreach (SiteItem saved in purged) {
                deleteFiles(saved, refs);
            }
            foreach (String file in new String[] { getIndexFile(), getRSSFile() }) {
                if (files.exists(file)) {
                    files.delete(file);
                }
            }
        }

        /// <summary>
        /// Drops each item whose saved page or enclosure is missing, so the next update fetches it
        /// again; returns how many it dropped.
        /// </summary>
        public int verifyReferences() {
            int count = items.RemoveAll(delegate(SiteItem s) {
                // An item with neither file saved is never dropped.
                bool missing = (s.file != null && !files.exists(s.file))
                    || (s.enclosureFile != null && !files.exists(s.enclosureFile));

                if (missing) {
                    log.Info(url + ": the file of " + s.getKey() + " is missing; it will be fetched again.");
                }
                return missing;
            });
            // RemoveAll's count of removed items.
            return count;
        }
    }
}
