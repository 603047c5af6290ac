using System;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using com.ellerix.css;
using com.ellerix.networking;
using com.ellerix.rss.activesync;

namespace com.ellerix.examples {
    /// <summary>
    /// The library calls that no program of the project makes. Given a CSS file it prints what the
    /// parser found and the CSS written back; given a URL, a user name and a password it fetches
    /// the URL with that login; with nothing it shows the status of the running sync service.
    /// </summary>
    public class LibraryExample {
        [STAThread]
        public static void Main(String[] args) {
            if (args.Length == 1) {
                showCSS(args[0]);
            } else if (args.Length == 3) {
                fetchWithLogin(new URL(args[0]), args[1], args[2]);
            } else {
                // Subscribes to the service when it opens, with a replay of its current state, and
                // unsubscribes when closed.
                Application.Run(new SynchronizationObserverUI(true, true));
            }
        }

        private static void showCSS(String file) {
            CSS css = new CSS(System.IO.File.ReadAllText(file));

            foreach (AtRule rule in css.getAtRules()) {
                Console.WriteLine("At-rule @" + rule.getName() + ": " + rule.toCSS());
            }
            foreach (Rule rule in css.getRules()) {
                Console.WriteLine("Rule " + rule.getSelectors().ToString(", ") + ": " + rule.toCSS());
            }
            Console.WriteLine("Written back:\n" + css.toCSS());
        }

        private static void fetchWithLogin(URL url, String user, String password) {
            CredentialList logins = CredentialList.getInstance();

            // The login is sent to any URL of the same host whose path starts with this one.
            logins.add(url, new NetworkCredential(user, password));
            Console.WriteLine("Fetched " + url + ":\n" + HTTP.create(null, url).get());

            // The stored form protects each entry for the current user.
            XmlDocument doc = new XmlDocument();
            XmlElement stored = doc.CreateElement("logins");
            doc.AppendChild(stored);
            logins.serialize(doc, stored);
            logins.remove(url);
            logins.deserialize(stored);
            foreach (CredentialInformation info in logins.iterate()) {
                Console.WriteLine("Stored login: " + info.url + " user " + info.username + " password " + (info.password == null ? "(left out)" : info.password));
            }
        }
    }
}
