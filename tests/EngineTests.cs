/*
 * Drives the feed update engine end to end against canned HTTP responses. The constructor gives
 * each test a fresh working directory with no saved site list and no content or sites folders, and
 * installs a test HTTP factory serving one RSS feed, two pages and an enclosure; Dispose removes
 * the factory and the canned content so none of it reaches later tests. The tests run Sites
 * through update, removal, purge and verification, checking callback order, stored files, the
 * generated index and RSS pages, and the list a new Sites reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using com.ellerix.feeds;
using com.ellerix.networking;
using com.ellerix.rss;

namespace tests {
    /// <summary>
    /// Records each progress callback as one line, items by title and sites by URL, so a test can
    /// compare the whole sequence.
    /// </summary>
    public class RecordingProgress : UpdateProgress {
        public List<string> calls = new List<string>();

        public void initialize(Sites sites) { calls.Add("initialize"); }
        public void starting(Site site) { calls.Add("starting " + site.getURL()); }
        public void setItemCount(Site site, int items) { calls.Add("count " + items); }
        public void starting(Site site, Item item) { calls.Add("starting item " + item.getTitle()); }
        public void completed(Site site, Item item) { calls.Add("completed item " + item.getTitle()); }
        public void completed(Site site) { calls.Add("completed " + site.getURL()); }
        public void deinitialize() { calls.Add("deinitialize"); }
    }

    public class EngineTests : IDisposable {
        private const string FeedURL = "http://example.com/feeds/rss.xml";
        private string working;

        public EngineTests() {
            working = Setup.initialize();
            // Without the saved list a new Sites starts empty; File.Delete does not fail when the
            // file is absent.
            System.IO.File.Delete(Path.Combine(working, "Sites.xml"));
            foreach (string dir in new string[] { "content", "sites" }) {
                if (System.IO.Directory.Exists(Path.Combine(working, dir))) {
                    System.IO.Directory.Delete(Path.Combine(working, dir), true);
                }
            }
            TestHTTP.clear();
            HTTP.setFactory(new HTTP.Factory(TestHTTP.createTest));
            // The feed's enclosure is a path from the host root that resolves against the feed URL
            // to the mp3 served below.
            TestHTTP.addContent(new URL(FeedURL), FeedTests.RSS2);
            TestHTTP.addContent(new URL("http://example.com/1.html"), "<p>one</p>");
            TestHTTP.addContent(new URL("http://example.com/2.html"), "<p>two</p>");
            TestHTTP.addContent(new URL("http://example.com/media/1.mp3"), new byte[] { 1, 2, 3 });
        }

        public void Dispose() {
            HTTP.setFactory(null);
            TestHTTP.clear();
        }

        private string content(string url, string extension) {
            // contentFile returns a backslash-separated relative path; turning it into forward
            // slashes lets Path.Combine build a usable path on any platform.
            return Path.Combine(working, Site.contentFile(new URL(url), extension).Replace('\\', '/'));
        }

        private static Site addSite(Sites sites, string url, int keep) {
            Site site = new Site(url);
            site.setMaximumPagesToKeep(keep);
            site.setSaveEnclosures(true);
            site.setGenerateRSS(true);
            sites.add(site);
            return site;
        }

        [Fact]
        public void updatesFetchOnlyNewItemsAndKeepTheNewest() {
            Sites sites = new Sites();
            // This site has no canned content, so its fetch fails; it still gets starting and
            // completed, with no count or items, and the update moves on to the next site.
            addSite(sites, "http://unreachable.example.com/rss.xml", 5);
            // A limit of two equals the feed's two items, so the first update keeps both.
            Site site = addSite(sites, FeedURL, 2);
            RecordingProgress progress = new RecordingProgress();

            sites.update(progress);

            Assert.Equal(new string[] { "initialize", "starting http://unreachable.example.com/rss.xml", "completed http://unreachable.example.com/rss.xml",
                "starting " + FeedURL, "count 2", "starting item One", "completed item One", "starting item Two", "completed item Two",
                "completed " + FeedURL, "deinitialize" }, progress.calls.ToArray());
            Assert.Equal("<p>one</p>", System.IO.File.ReadAllText(content("http://example.com/1.html", ".html")));
            Assert.Equal(new byte[] { 1, 2, 3 }, System.IO.File.ReadAllBytes(content("http://example.com/media/1.mp3", ".mp3")));
            string index = System.IO.File.ReadAllText(Path.Combine(working, site.getIndexFile().Replace('\\', '/')));
            // The index links to stored pages through ../, one directory above the index file.
            Assert.Contains("../" + Site.contentFile(new URL("http://example.com/2.html"), ".html").Replace('\\', '/'), index);
            Assert.Contains("file:///", System.IO.File.ReadAllText(Path.Combine(working, site.getRSSFile().Replace('\\', '/'))));
            Assert.Contains(site.getIndexFile().Replace('\\', '/'), System.IO.File.ReadAllText(Path.Combine(working, "index.html")));
            Assert.Equal("News", new Sites().getSite(FeedURL).getTitle());

            // With the pages now unavailable, the second update still keeps page two on disk and
            // referenced, so items already stored are not fetched again.
            TestHTTP.addContent(new URL("http://example.com/1.html"), (string)null);
            TestHTTP.addContent(new URL("http://example.com/2.html"), (string)null);
            sites.update(new RecordingProgress());
            Assert.True(System.IO.File.Exists(content("http://example.com/2.html", ".html")));
            Assert.True(site.refersTo(Site.contentFile(new URL("http://example.com/2.html"), ".html")));

            // Item Zero goes in before the others, making three items against a limit of two: Zero
            // and One stay, and Two, last in the feed, loses its file.
            TestHTTP.addContent(new URL(FeedURL), FeedTests.RSS2.Replace("<item>", "<item><title>Zero</title><link>http://example.com/0.html</link></item><item>"));
            TestHTTP.addContent(new URL("http://example.com/0.html"), "<p>zero</p>");
            sites.update(new RecordingProgress());
            Assert.True(System.IO.File.Exists(content("http://example.com/0.html", ".html")));
            Assert.False(System.IO.File.Exists(content("http://example.com/2.html", ".html")));
            Assert.True(System.IO.File.Exists(content("http://example.com/1.html", ".html")));
        }

        [Fact]
        public void purgingKeepsFilesOtherSitesReferTo() {
            Sites sites = new Sites();
            Site first = addSite(sites, FeedURL, 5);
            // The second feed matches the first except that page three replaces page two, so page
            // one and the enclosure are shared by both sites.
            TestHTTP.addContent(new URL("http://example.com/other.xml"), FeedTests.RSS2.Replace("http://example.com/2.html", "http://example.com/3.html"));
            TestHTTP.addContent(new URL("http://example.com/3.html"), "<p>three</p>");
            Site second = addSite(sites, "http://example.com/other.xml", 5);
            sites.update(new RecordingProgress());

            // Removing with true deletes the first site's index and its pages, except page one,
            // which the second site still refers to; the saved list drops the site.
            sites.remove(first, true);

            Assert.True(System.IO.File.Exists(content("http://example.com/1.html", ".html")));
            Assert.False(System.IO.File.Exists(content("http://example.com/2.html", ".html")));
            Assert.False(System.IO.File.Exists(Path.Combine(working, first.getIndexFile().Replace('\\', '/'))));
            Assert.Null(new Sites().getSite(FeedURL));

            // Purging deletes stored content even when shared, and clears the remaining site's
            // references.
            sites.purgeAllSites();
            Assert.False(System.IO.File.Exists(content("http://example.com/1.html", ".html")));
            Assert.False(second.refersTo(Site.contentFile(new URL("http://example.com/3.html"), ".html")));
        }

        [Fact]
        public void verifyDropsItemsWhoseFileIsGone() {
            Sites sites = new Sites();
            addSite(sites, FeedURL, 5);
            sites.update(new RecordingProgress());
            System.IO.File.Delete(content("http://example.com/1.html", ".html"));

            // Verification drops only the reference whose file is gone, and the list a fresh Sites
            // reads shows the change was saved.
            sites.verifyReferencesAgainstDisk();

            Site loaded = new Sites().getSite(FeedURL);
            Assert.False(loaded.refersTo(Site.contentFile(new URL("http://example.com/1.html"), ".html")));
            Assert.True(loaded.refersTo(Site.contentFile(new URL("http://example.com/2.html"), ".html")));
        }

        [Fact]
        public void updaterRefusesAnUnknownArgument() {
            int exitCode;
            // Runs the updater as a separate process; an unknown argument must end it with exit
            // code 1 and the error message in its output.
            string output = Setup.runProgram("RSSUpdate.exe", "--bogus", out exitCode);

            Assert.Equal(1, exitCode);
            Assert.Contains("Invalid command line argument: --bogus", output);
        }
    }
}
