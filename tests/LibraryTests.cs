/*
 * Unit tests for the supporting libraries: the CSS parser and writer, URL parsing and reference
 * resolution, HTTP fetching with stored logins and file URLs, feed type detection, OPML reading
 * and writing, the HTML reader's tag handling, the saved site list with OPML import and export,
 * and directory listing helpers. Most tests build their input inline and check parsed values, and
 * several check a round trip, where output parsed again must write back identically. Networking
 * tests serve from a local listener on a free loopback port; site tests use the working directory
 * Setup prepares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Xunit;
using com.ellerix.css;
using com.ellerix.engine;
using com.ellerix.feeds;
using com.ellerix.html;
using com.ellerix.networking;
using com.ellerix.rss;

namespace tests {
    public class CSSTests {
        [Fact]
        public void parsesAtRulesAndRulesAndWritesThemBack() {
            // One at-rule each of charset, import, media and page, then one rule with two
            // selectors; the rule inside the media block belongs to that at-rule, so the top level
            // has a single rule.
            CSS css = new CSS("@charset \"utf-8\";\n@import url(\"print.css\") print;\n"
                + "@media screen { p { color: red } }\n@page :first { margin: 1in }\n"
                + "h1, h2 { font-weight: bold; color: blue }");

            Assert.Equal(4, css.getAtRules().Count);
            // The charset keeps its quotes, while the import URL comes back without url() or
            // quotes.
            Assert.Equal("\"utf-8\"", ((AtCharset)css.getAtRules()[0]).getCharacterSet());
            Assert.Equal("print.css", ((AtImport)css.getAtRules()[1]).getURL());
            Assert.True(((AtMedia)css.getAtRules()[2]).hasMedium("screen"));
            Assert.True(((AtPage)css.getAtRules()[3]).isFirst());
            Assert.Single(css.getRules());
            Assert.Equal("blue", css.getRules()[0].getProperty("color").getValue());
            string written = css.toCSS();
            // Writing, parsing that output and writing again must give the same text.
            Assert.Equal(written, new CSS(written).toCSS());
        }

        [Fact]
        public void keepsQuotedDelimitersEscapesAndTheLastBlockWhole() {
            // Each piece hides a delimiter the parser must not split on: a semicolon in a quoted
            // import, a brace in a quoted value, an escaped semicolon and an escaped digit in
            // selectors; the page block has no space before its brace and the media block ends the
            // text.
            CSS css = new CSS("@import \"a;b.css\";\n@foo bar;\np { content: \"}\" }\n.a\\;b { color: red }\n"
                + "\\31 { color: blue }\n@page{ margin: 1in }\n@media screen { p { color: red } }");

            Assert.Equal("a;b.css", ((AtImport)css.getAtRules()[0]).getURL());
            Assert.True(((AtImport)css.getAtRules()[0]).hasMedium("print"));
            Assert.Equal("\"}\"", css.getRules()[0].getProperty("content").getValue());
            Assert.Equal(".a\\;b", css.getRules()[1].getSelectors().at(0));
            Assert.Equal("\\31", css.getRules()[2].getSelectors().at(0));
            // The unknown @foo rule takes index 1, so page sits at index 2 and media at 3.
            Assert.Equal("1in", ((AtPage)css.getAtRules()[2]).getProperty("margin").getValue());
            Assert.True(((AtMedia)css.getAtRules()[3]).hasMedium("screen"));
            // At-rules are written back to back without newlines, with the import in url() form
            // and no quotes.
            Assert.StartsWith("@import url(a;b.css);@foo bar;@page {", css.toCSS());
            // A stray backslash after the last block still leaves the block as one rule.
            Assert.Single(new CSS("p { color: red }\\").getRules());
            // Splitting on a double newline at its first match leaves the third newline at the
            // start of the second piece, so the pieces are one and a newline plus two.
            Assert.Equal("one|\ntwo", StringList.makeList("one\n\n\ntwo", "\n\n", false).ToString("|"));
        }
    }

    public class URLTests {
        [Fact]
        public void readsFileURLsOfBothKindsOfPath() {
            // A file URL over a Unix path keeps the extra leading slash; over a drive path it
            // gains a slash before the drive letter and keeps the backslash.
            Assert.Equal("//tmp/x.opml", new URL("file:///" + "/tmp/x.opml").getPath());
            Assert.Equal("/C:\\x.opml", new URL("file:///" + "C:\\x.opml").getPath());
            // The host reads back lowercase and the URL equals its lowercase form, with port,
            // query and fragment kept.
            URL url = new URL("HTTP://Example.COM:8080/a/b.html?q=1#top");
            Assert.Equal("example.com", url.getHost());
            Assert.Equal(new URL("http://example.com:8080/a/b.html?q=1#top"), url);
            // Text with no scheme and a port that is not a number both throw
            // MalformedURLException.
            Assert.Throws<MalformedURLException>(() => new URL("example.com/feed"));
            Assert.Throws<MalformedURLException>(() => new URL("http://example.com:x/"));
        }

        [Fact]
        public void resolvesReferences() {
            URL page = new URL("http://example.com/a/b/page.html?x=1");

            // A plain name replaces the last path segment, .. climbs one directory from there, and
            // a leading slash starts at the host's root; a reference starting with two slashes
            // keeps only the scheme.
            Assert.Equal("http://example.com/a/b/feed.xml", page.makeReference("feed.xml").ToString());
            Assert.Equal("http://example.com/a/feed.xml", page.makeReference("../feed.xml").ToString());
            Assert.Equal("http://example.com/feed.xml", page.makeReference("/feed.xml").ToString());
            Assert.Equal("http://other.org/x", page.makeReference("//other.org/x").ToString());
            // A query-only reference keeps the path and replaces the query, a fragment-only one
            // keeps the query as well, and an absolute URL with another scheme is used as it
            // stands.
            Assert.Equal("http://example.com/a/b/page.html?y=2", page.makeReference("?y=2").ToString());
            Assert.Equal("http://example.com/a/b/page.html?x=1#s", page.makeReference("#s").ToString());
            Assert.Equal("ftp://x.org/f", page.makeReference("ftp://x.org/f").ToString());
        }
    }

    public class NetworkingTests {
        private static int freePort() {
            // Binding to port 0 lets the system pick an unused loopback port, which is read back
            // and released for the listener below.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void sendsTheStoredLoginOnlyWhereItsHostAndPathMatch() {
            int port = freePort();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            // With Basic authentication required, the listener itself answers requests that carry
            // no login, so the handler thread only sees ones that did.
            server.AuthenticationSchemes = AuthenticationSchemes.Basic;
            server.Start();
            // The handler echoes the received user name and password as the body, showing which
            // login was sent; the loop ends when Stop makes GetContext throw, which the empty
            // catch absorbs.
            Thread thread = new Thread(delegate() {
                try {
                    for (;;) {
                        HttpListenerContext context = server.GetContext();
                        HttpListenerBasicIdentity user = context.User.Identity as HttpListenerBasicIdentity;
                        byte[] body = System.Text.Encoding.UTF8.GetBytes(user.Name + ":" + user.Password);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                } catch (Exception) {
                }
            });
            thread.Start();
            URL login = new URL("http://127.0.0.1:" + port + "/private/");
            try {
                // The login is stored for the private path prefix, and both text and binary
                // fetches below it send it.
                CredentialList.getInstance().add(login, new NetworkCredential("joe", "secret"));

                Assert.Equal("joe:secret", HTTP.create(null, new URL("http://127.0.0.1:" + port + "/private/feed.xml")).get());
                Assert.Equal("joe:secret", System.Text.Encoding.UTF8.GetString(HTTP.create(null, new URL("http://127.0.0.1:" + port + "/private/1.mp3")).getBinary()));
                // A path outside the prefix goes without the login, so the listener rejects it and
                // the resulting exception names the URL.
                Exception e = Assert.ThrowsAny<Exception>(() => HTTP.create(null, new URL("http://127.0.0.1:" + port + "/public/feed.xml")).get());
                Assert.Contains("/public/feed.xml", e.Message);
            } finally {
                // CredentialList is a shared singleton, so the login is removed in finally even
                // when an assertion fails, and the listener is stopped to end the handler thread.
                CredentialList.getInstance().remove(login);
                server.Stop();
            }
        }

        [Fact]
        public void keepsLoginsAcrossSerialization() {
            URL login = new URL("http://example.com/members/");
            CredentialList list = CredentialList.getInstance();
            list.add(login, new NetworkCredential("ann", "plain-secret", "dom"));
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("logins");
            doc.AppendChild(root);
            // Serialization writes the login under the given element without the password as plain
            // text.
            list.serialize(doc, root);
            list.remove(login);
            Assert.DoesNotContain("plain-secret", root.InnerText);

            // An extra data element holding unencoded text goes in before reading back; one login
            // returns with its URL and user name, and its password reads as null.
            root.AppendChild(doc.CreateElement("data")).InnerText = "not encoded";
            list.deserialize(root);
            List<CredentialInformation> stored = new List<CredentialInformation>();
            foreach (CredentialInformation info in list.iterate()) {
                stored.Add(info);
            }
            // Removed again so the singleton holds no test login afterwards.
            list.remove(login);

            Assert.Single(stored);
            Assert.Equal(login, stored[0].url);
            Assert.Equal("ann", stored[0].username);
            Assert.Null(stored[0].password);
        }

        [Fact]
        public void readsFileURLsAndNamesTheURLOfAMissingFile() {
            string file = Path.Combine(Setup.temporaryDirectory(), "page.txt");
            System.IO.File.WriteAllText(file, "<p>\nhello</p>");

            // Text reads end the last line with a newline, while getBinary returns the bytes
            // unchanged and works while another stream holds the file open read-only.
            Assert.Equal("<p>\nhello</p>\n", HTTP.create(null, new URL("file:///" + file)).get());
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                Assert.Equal("<p>\nhello</p>", System.Text.Encoding.UTF8.GetString(HTTP.create(null, new URL("file:///" + file)).getBinary()));
            }
            // A missing file throws, and the message names it.
            Exception e = Assert.ThrowsAny<Exception>(() => HTTP.create(null, new URL("file:///" + file + ".missing")).get());
            Assert.Contains("page.txt.missing", e.Message);
        }
    }

    public class FeedTests {
        /// <summary>
        /// Shared with the engine tests: two items, the first with a description and an enclosure
        /// given as a path from the host root, the second with only title and link.
        /// </summary>
        public const string RSS2 = "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>News</title>"
            + "<description>All the news</description>"
            + "<item><title>One</title><link>http://example.com/1.html</link><description>First</description>"
            + "<enclosure url=\"/media/1.mp3\" type=\"audio/mpeg\" length=\"3\"/></item>"
            + "<item><title>Two</title><link>http://example.com/2.html</link></item></channel></rss>";

        [Fact]
        public void tellsFeedsFromOtherDocuments() {
            URL url = new URL("http://example.com/feeds/rss.xml");

            // The factory still detects RSS when a newline comes before the XML declaration.
            RSS rss = (RSS)FeedFactory.create(url, "\n" + RSS2);
            Assert.Equal("RSS 2.0", rss.getType());
            Assert.Equal("News", rss.getTitle());
            Assert.Equal(2, rss.getNumberOfItems());
            Assert.Equal("http://example.com/media/1.mp3", rss.getItems()[0].getEnclosureURL().ToString());
            // An item with no description reads as an empty string, not null.
            Assert.Equal("", rss.getItems()[1].getDescription());

            // RDF markup in the RSS 1.0 namespace counts as RSS 1.0, with the item outside the
            // channel still counted.
            Feed rdf = FeedFactory.create(url, "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns=\"http://purl.org/rss/1.0/\">"
                + "<channel><title>R</title></channel><item><title>i</title><link>http://e.org/i</link></item></rdf:RDF>");
            Assert.Equal("RSS 1.0", rdf.getType());
            Assert.Equal(1, rdf.getNumberOfItems());

            // In Atom, the link with rel enclosure becomes the enclosure and the one with no rel
            // the item URL; both relative hrefs resolve against the feed URL's directory.
            Atom atom = (Atom)FeedFactory.create(url, "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>A</title><subtitle>S</subtitle>"
                + "<entry><title>E</title><link rel=\"enclosure\" href=\"e.mp3\"/><link href=\"entry.html\"/><summary>Sum</summary></entry></feed>");
            Assert.Equal("Atom 1.0", atom.getType());
            Assert.Equal("S", atom.getDescription());
            Assert.Equal("http://example.com/feeds/entry.html", atom.getItems()[0].getURL().ToString());
            Assert.Equal("http://example.com/feeds/e.mp3", atom.getItems()[0].getEnclosureURL().ToString());

            Assert.Equal("OPML", FeedFactory.create(url, "<opml version=\"1.1\"><head><title>O</title></head><body/></opml>").getType());
            // A page and broken markup both give null rather than a feed or an exception.
            Assert.Null(FeedFactory.create(url, "<html><head><title>page</title></head></html>"));
            Assert.Null(FeedFactory.create(url, "<html><p>not closed</html>"));
        }

        [Fact]
        public void readsAndWritesBackOPML() {
            string text = "<opml version=\"1.1\"><head><title>Subs</title></head><body>"
                + "<outline text=\"Folder\"><outline text=\"A\" title=\"A\" type=\"rss\" xmlUrl=\"http://a.org/rss\"/>"
                + "<outline text=\"B\" xmlUrl=\"not a url\"/></outline></body></opml>";
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            // Every outline counts as an item, the folder included, giving three.
            OPML opml = new OPML(null, doc);

            Assert.Equal("Subs", opml.getTitle());
            Assert.Equal(3, opml.getNumberOfItems());
            string written = opml.toXml().OuterXml;
            doc.LoadXml(written);
            // The written form survives a second read and write unchanged, and the outline whose
            // xmlUrl is not a URL loses that value.
            Assert.Equal(written, new OPML(null, doc).toXml().OuterXml);
            Assert.DoesNotContain("not a url", written);
        }

        [Fact]
        public void findsTheAlternateFeedLinkOfAPage() {
            // Only the real link tag may come out: the one inside a comment and the one inside a
            // script string are skipped, and the less-than in body text must not open a tag.
            List<Node> nodes = new HTMLReader().parseDocument("<html><head><!-- <link rel=alternate href=comment.xml> -->"
                + "<script>if (a <b) document.write('<link href=script.xml>');</script>"
                + "<LINK REL=Alternate Type='application/rss+xml' HREF=\"/feed?a=1&amp;b=2\" disabled>"
                + "</head><body>a < b</body></html>");
            List<HTMLNode> links = new List<HTMLNode>();
            foreach (Node node in nodes) {
                HTMLNode tag = node as HTMLNode;
                // Tag names are compared lowercased, since the source writes LINK in capitals.
                if (tag != null && tag.getTag().ToLower().Equals("link")) {
                    links.Add(tag);
                }
            }

            Assert.Single(links);
            Assert.Equal("alternate", links[0].getAttribute("rel").ToLower());
            // The entity in the href is decoded, a value-less attribute still counts as present,
            // and an absent one reads as null.
            Assert.Equal("/feed?a=1&b=2", links[0].getAttribute("href"));
            Assert.True(links[0].hasAttribute("disabled"));
            Assert.Null(links[0].getAttribute("title"));
        }
    }

    public class SitesTests {
        private static void writeOPML(string file, string body) {
            System.IO.File.WriteAllText(file, "<?xml version=\"1.0\"?><opml version=\"1.1\"><head/><body>" + body + "</body></opml>");
        }

        [Fact]
        public void keepsTheSiteListAndImportsOPML() {
            string working = Setup.initialize();
            // With the saved list deleted, a new Sites starts empty.
            System.IO.File.Delete(Path.Combine(working, "Sites.xml"));
            Sites sites = new Sites();
            Assert.Empty(sites.getSites());

            Site site = new Site("");
            Assert.Throws<MalformedURLException>(() => site.setURL("no scheme"));
            site.setURL("http://example.com/rss.xml");
            site.setMaximumPagesToKeep(7);
            site.setGenerateRSS(true);
            site.setDescriptionInIndex(IndexDescriptions.OLD);
            sites.add(site);

            // A new Sites reads the list that add saved; a site without a title reports its URL as
            // the title.
            Site loaded = new Sites().getSite("http://example.com/rss.xml");
            Assert.Equal("http://example.com/rss.xml", loaded.getTitle());
            Assert.Equal(7, loaded.getMaximumPagesToKeep());
            Assert.True(loaded.shouldGenerateRSS());
            Assert.Equal(IndexDescriptions.OLD, loaded.getDescriptionInIndex());

            string opml = Path.Combine(Setup.temporaryDirectory(), "subs.opml");
            writeOPML(opml, "<outline text=\"Folder\"><outline text=\"New\" xmlUrl=\"http://new.org/rss\"/>"
                + "<outline text=\"Old\" xmlUrl=\"http://example.com/rss.xml\"/></outline><outline text=\"Text only\"/>");
            // The text-only outline is skipped, and the imported site takes its title from the
            // outline text and the configured default page limit.
            Assert.Equal(2, sites.importOPML(new URL("file:///" + opml)));
            Assert.Equal("New", new Sites().getSite("http://new.org/rss").getTitle());
            Assert.Equal(RSSConfig.getMaximumPagesToKeep(), sites.getSite("http://new.org/rss").getMaximumPagesToKeep());

            // Exporting to OPML and importing into an empty list brings both sites back.
            sites.toOPML().Save(opml);
            System.IO.File.Delete(Path.Combine(working, "Sites.xml"));
            Sites again = new Sites();
            Assert.Equal(0, again.importOPML(new URL("file:///" + opml)));
            Assert.Equal(2, again.getSites().Count);
        }

        [Fact]
        public void refusesAnOPMLImportThatIsNoXML() {
            Setup.initialize();
            string file = Path.Combine(Setup.temporaryDirectory(), "bad.opml");
            System.IO.File.WriteAllText(file, "just text");

            // Text that is not XML makes import throw XmlException.
            Assert.Throws<XmlException>(() => new Sites().importOPML(new URL("file:///" + file)));
        }
    }

    public class DirectoryTests {
        [Fact]
        public void listsAndSortsDirectoriesAndFindsTheirFiles() {
            string root = Setup.temporaryDirectory();
            System.IO.Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            System.IO.Directory.CreateDirectory(Path.Combine(root, "a b"));
            System.IO.File.WriteAllText(Path.Combine(root, "a", "b", "page.html"), "x");

            // Listing returns the root and every subdirectory; after sorting, each directory comes
            // right before its own subdirectories, and names normalize to backslash paths from the
            // root, the root itself empty.
            List<com.ellerix.rss.Directory> list = DirectoryMakerUtilities.sort(FilesystemDirectoryMaker.makeListing(root));
            List<string> order = new List<string>();
            foreach (com.ellerix.rss.Directory d in list) {
                order.Add(DirectoryMakerUtilities.normalizeDirectory(root, d.getDirectory()));
            }
            Assert.Equal(new string[] { "", "\\a", "\\a\\b", "\\a b" }, order.ToArray());

            // Directory and file lookups ignore case and accept either slash, so an uppercased
            // root with mixed separators still finds a\b and PAGE.html matches page.html; absent
            // entries give null.
            com.ellerix.rss.Directory found = DirectoryMakerUtilities.getDirectory(list, root.ToUpper() + "/A\\B");
            Assert.NotNull(found);
            Assert.NotNull(DirectoryMakerUtilities.getFile(found, root + "\\a\\b\\PAGE.html"));
            Assert.Null(DirectoryMakerUtilities.getFile(found, root + "\\a\\b\\other.html"));
            Assert.Null(DirectoryMakerUtilities.getDirectory(list, root + "\\c"));
        }
    }
}
