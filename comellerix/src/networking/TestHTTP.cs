/*
 * Implements HTTP from static in-memory tables keyed by URL text, with separate tables for text
 * and binary content and an optional redirect target per URL. Every instance shares the tables
 * until clear empties them. get and getBinary throw when their table has no entry, and a redirect
 * takes effect only when content is found.
 */
using System;
using System.Collections.Generic;

namespace com.ellerix.networking {
    public class TestHTTP : HTTP {
        private static SortedList<string, string> stringData = new SortedList<string, string>();
        private static SortedList<string, byte[]> byteData = new SortedList<string, byte[]>();
        private static SortedList<string, URL> redirectedList = new SortedList<string, URL>();
        private URL location;

        /// <summary>
        /// Replaces any existing entry for the URL, and passing null only removes it; the binary
        /// and redirect setters behave the same way.
        /// </summary>
        public static void addContent(URL url, string data) {
            if (stringData.ContainsKey(url.ToString())) {
                stringData.Remove(url.ToString());
            }
            if (data != null) {
                stringData.Add(url.ToString(), data);
            }
        }

        public static void addContent(URL url, byte[] data) {
            if (byteData.ContainsKey(url.ToString())) {
                byteData.Remove(url.ToString());
            }
            if (data != null) {
                byteData.Add(url.ToString(), data);
            }
        }

        public static void addRedirect(URL url, URL redirect) {
            if (redirectedList.ContainsKey(url.ToString())) {
                redirectedList.Remove(url.ToString());
            }
            if (redirect != null) {
                redirectedList.Add(url.ToString(), redirect);
            }
        }

        public static void clear() {
            byteData.Clear();
            stringData.Clear();
            redirectedList.Clear();
        }

        /// <summary>
        /// type is ignored; each call returns a new TestHTTP.
        /// </summary>
        public static HTTP createTest(string type, URL url) {
            return new TestHTTP(url);
        }

        public TestHTTP(URL url) : base(url) {
        }

        /// <summary>
        /// Returns the redirect target set by an earlier successful fetch on this instance, if any,
        /// and otherwise the requested URL.
        /// </summary>
        public override URL getActualURL() {
            if (location != null) {
                return location;
            }
            return url;
        }

        public override string get() {
            if (stringData.ContainsKey(url.ToString())) {
                if (redirectedList.ContainsKey(url.ToString())) {
                    location = redirectedList[url.ToString()];
                }
                return stringData[url.ToString()];
            }
            throw new Exception(url.ToString() + ": Not found.");
        }

        public override byte[] getBinary() {
            if (byteData.ContainsKey(url.ToString())) {
                if (redirectedList.ContainsKey(url.ToString())) {
                    location = redirectedList[url.ToString()];
                }
                return byteData[url.ToString()];
            }
            throw new Exception(url.ToString() + ": Not found.");
        }
    }
}
