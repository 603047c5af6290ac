/*
 * Parses the text by cutting pieces off from the right: first the fragment, then the query, then
 * the path at the first slash, then the port at the last colon of what remains. ToString rebuilds
 * the text from these parts. Equals and GetHashCode compare that rebuilt text, so URLs that differ
 * only in the case of scheme or host are equal. makeReference builds text from the parts and
 * parses it again through the constructor.
 */
using System;
using System.Text;

namespace com.ellerix.networking {
    /// <summary>
    /// Thrown when a text cannot be read as scheme://host[:port]/path?query#ref.
    /// </summary>
    public class MalformedURLException : Exception {
        public MalformedURLException(String message) : base(message) {
        }
    }

    /// <summary>
    /// A URL read as scheme://host[:port]/path?query#ref. The text is parsed here rather than by
    /// System.Uri, so "file:///" followed by either "C:\x.opml" or "/tmp/x.opml" keeps the whole
    /// local path after the first slash of the path.
    /// </summary>
    public class URL {
        private String scheme;
        private String host;
        /// <summary>
        /// -1 means no port was written, and getAuthority then leaves it out.
        /// </summary>
        private int port = -1;
        private String path;
        /// <summary>
        /// Null means there was no '?'. A bare '?' gives "", and ToString then writes the '?' back.
        /// </summary>
        private String query;
        private String reference;

        public URL(String text) {
            if (text == null) {
                throw new MalformedURLException("No URL given.");
            }
            text = text.Trim();
            // This rejects text without "://" and text that starts with it, e.g. "mailto:a" or
            // "://x".
            int schemeEnd = text.IndexOf("://");

            if (schemeEnd <= 0 || !isScheme(text.Substring(0, schemeEnd))) {
                throw new MalformedURLException("No scheme in " + text);
            }
            scheme = text.Substring(0, schemeEnd).ToLower();
            String rest = text.Substring(schemeEnd + 3);

            int hash = rest.IndexOf('#');
            if (hash != -1) {
                reference = rest.Substring(hash + 1);
                rest = rest.Substring(0, hash);
            }
            int question = rest.IndexOf('?');
            if (question != -1) {
                query = rest.Substring(question + 1);
                rest = rest.Substring(0, question);
            }
            int slash = rest.IndexOf('/');
            String authority = slash == -1 ? rest : rest.Substring(0, slash);

            path = slash == -1 ? "" : rest.Substring(slash);
            int colon = authority.LastIndexOf(':');
            if (colon != -1) {
                // "h:8080" gives port 8080, while "h:" or "h:x" fails the parse and throws.
                if (!int.TryParse(authority.Substring(colon + 1), out port) || port < 0) {
                    throw new MalformedURLException("Bad port in " + text);
                }
                authority = authority.Substring(0, colon);
            }
            // Only scheme and host are lower-cased; the path, query and reference keep their case.
            host = authority.ToLower();
        }

        private static bool isScheme(String text) {
            // Both callers pass a non-empty text, since they require the colon to be past position
            // 0.
            if (!char.IsLetter(text[0])) {
                return false;
            }
            foreach (char ch in text) {
                if (!char.IsLetterOrDigit(ch) && ch != '+' && ch != '-' && ch != '.') {
                    return false;
                }
            }
            return true;
        }

        public String getHost() { return host; }
        /// <summary>
        /// Empty when the URL names only a host, e.g. "http://example.com".
        /// </summary>
        public String getPath() { return path; }

        private String getAuthority() {
            return scheme + "://" + host + (port == -1 ? "" : ":" + port);
        }

        /// <summary>
        /// Resolves a reference found in the document at this URL: an absolute URL stands alone,
        /// "//host/x" keeps the scheme, "/x" the host, "?q" and "#r" the path, and anything else is
        /// taken relative to this URL's directory, with "." and ".." segments folded.
        /// </summary>
        public URL makeReference(String text) {
            text = text.Trim();
            int colon = text.IndexOf(':');

            // The first colon must be the one that starts "://", so "C:\x" or "mailto:x" are
            // resolved as relative paths.
            if (colon > 0 && text.IndexOf("://") == colon && isScheme(text.Substring(0, colon))) {
                return new URL(text);
            }
            if (text.StartsWith("//")) {
                return new URL(scheme + ":" + text);
            }
            // A URL with only a host resolves as if its path were "/".
            String basePath = path.Length == 0 ? "/" : path;
            String ending = "";

            if (text.StartsWith("#")) {
                // Keeps the path and query and replaces any old fragment.
                return new URL(getAuthority() + path + (query == null ? "" : "?" + query) + text);
            }
            if (text.StartsWith("?")) {
                // Keeps the path but drops both the old query and the old fragment.
                return new URL(getAuthority() + path + text);
            }
            int end = text.IndexOfAny(new char[] { '?', '#' });
            if (end != -1) {
                ending = text.Substring(end);
                text = text.Substring(0, end);
            }
            // For example, a base path "/a/b.html" with "c/d.html" gives "/a/c/d.html", while a
            // text that starts with "/" replaces the whole path.
            String joined = text.StartsWith("/") ? text : basePath.Substring(0, basePath.LastIndexOf('/') + 1) + text;
            return new URL(getAuthority() + foldSegments(joined) + ending);
        }

        /// <summary>
        /// The leading empty segment of an absolute path is never removed, so ".." cannot climb
        /// above the root. For example, "/a/../../b" folds through [""], ["","a"], [""], [""] to
        /// ["","b"], giving "/b". A trailing "." or ".." adds an empty segment, so "/a/b/.." gives
        /// "/a/".
        /// </summary>
        private static String foldSegments(String path) {
            String[] segments = path.Split('/');
            System.Collections.Generic.List<String> kept = new System.Collections.Generic.List<String>();

            for (int i = 0; i < segments.Length; i++) {
                bool last = i == segments.Length - 1;

                if (segments[i].Equals(".")) {
                    if (last) {
                        kept.Add("");
                    }
                } else if (segments[i].Equals("..")) {
                    if (kept.Count > 1) {
                        kept.RemoveAt(kept.Count - 1);
                    }
                    if (last) {
                        kept.Add("");
                    }
                } else {
                    kept.Add(segments[i]);
                }
            }
            return String.Join("/", kept.ToArray());
        }

        /// <summary>
        /// The rebuilt text is handed to System.Uri, which parses it by its own rules.
        /// </summary>
        public Uri ToUri() {
            return new Uri(ToString());
        }

        public override String ToString() {
            StringBuilder builder = new StringBuilder(getAuthority());

            builder.Append(path);
            if (query != null) {
                builder.Append("?").Append(query);
            }
            if (reference != null) {
                builder.Append("#").Append(reference);
            }
            return builder.ToString();
        }

        public override bool Equals(object right) {
            URL other = right as URL;

            return other != null && ToString().Equals(other.ToString());
        }

        public override int GetHashCode() {
            return ToString().GetHashCode();
        }
    }
}
