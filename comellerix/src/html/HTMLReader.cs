/*
 * Scans the page left to right with one index. Text up to the next '<' becomes a decoded text
 * Node, and a comment is jumped over. readTag turns a tag into an HTMLNode holding its attributes
 * and raw source, and returns where scanning resumes. After a script or style start tag,
 * everything up to the matching close tag is taken as one undecoded text node. An unterminated
 * comment, quote or tag runs to the end of the page instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace com.ellerix.html {
    /// <summary>
    /// Splits an HTML document into its text and its tags, in document order. It does not build a
    /// tree: comments are skipped, and the text of script and style elements is kept as text so
    /// that nothing inside it is taken for a tag.
    /// </summary>
    public class HTMLReader {
        public List<Node> parseDocument(String page) {
            List<Node> nodes = new List<Node>();
            int i = 0, length = page.Length;

            while (i < length) {
                int open = page.IndexOf('<', i);

                if (open == -1) {
                    open = length;
                }
                if (open > i) {
                    // Entities in text are decoded, e.g. "a &amp; b" becomes "a & b".
                    nodes.Add(new Node(WebUtility.HtmlDecode(page.Substring(i, open - i))));
                }
                if (open == length) {
                    break;
                }
                if (String.CompareOrdinal(page, open, "<!--", 0, 4) == 0) {
                    int endComment = page.IndexOf("-->", open + 4);

                    // A comment with no "-->" swallows the rest of the page.
                    i = endComment == -1 ? length : endComment + 3;
                    continue;
                }
                i = readTag(page, open, nodes);
                // The last node is either the new tag or the "<" text that readTag adds for a
                // stray bracket; "as" gives null for the latter, so only a real tag can start
                // script handling. A close tag's name is "/script", so it never matches here.
                HTMLNode tag = nodes[nodes.Count - 1] as HTMLNode;
                if (tag != null && (tag.getTag().ToLower().Equals("script") || tag.getTag().ToLower().Equals("style"))) {
                    // The search ignores case and keeps the text raw, so "&" inside a script stays
                    // as written. The close tag itself is read as an ordinary tag on the next
                    // pass.
                    int close = page.IndexOf("</" + tag.getTag(), i, StringComparison.OrdinalIgnoreCase);

                    if (close == -1) {
                        close = length;
                    }
                    if (close > i) {
                        nodes.Add(new Node(page.Substring(i, close - i)));
                    }
                    i = close;
                }
            }
            return nodes;
        }

        /// <summary>
        /// Reads the tag that starts at open and returns the index after its closing bracket. A "&lt;"
        /// that starts no tag name is kept as text.
        /// </summary>
        private int readTag(String page, int open, List<Node> nodes) {
            int length = page.Length, i = open + 1;
            int nameStart = i;

            // The name ends at whitespace, '>' or a '/' after its first character, so "</p>" gives
            // "/p" and "<br/>" gives "br".
            while (i < length && !char.IsWhiteSpace(page[i]) && page[i] != '>' && (page[i] != '/' || i == nameStart)) {
                i++;
            }
            String name = page.Substring(nameStart, i - nameStart);
            // For example "a < b" or "<3" gives a name that is empty or starts with no letter. A
            // single "<" text node is emitted, and scanning resumes just after it, so the rest is
            // read as text.
            if (name.Length == 0 || !(char.IsLetter(name[0]) || name[0] == '/' || name[0] == '!')) {
                nodes.Add(new Node("<"));
                return open + 1;
            }
            HTMLNode node = new HTMLNode(null, name);

            while (i < length && page[i] != '>') {
                // Spaces and slashes between attributes are skipped, so "<br />" has no
                // attributes.
                if (char.IsWhiteSpace(page[i]) || page[i] == '/') {
                    i++;
                    continue;
                }
                int attrStart = i;
                while (i < length && !char.IsWhiteSpace(page[i]) && page[i] != '=' && page[i] != '>' && page[i] != '/') {
                    i++;
                }
                String attribute = page.Substring(attrStart, i - attrStart);
                String value = "";

                while (i < length && char.IsWhiteSpace(page[i])) {
                    i++;
                }
                if (i < length && page[i] == '=') {
                    i++;
                    while (i < length && char.IsWhiteSpace(page[i])) {
                        i++;
                    }
                    if (i < length && (page[i] == '"' || page[i] == '\'')) {
                        // The value ends at the same kind of quote it started with, so "a='x\"y'"
                        // keeps the double quote. With no closing quote, the value runs to the end
                        // of the page.
                        int endQuote = page.IndexOf(page[i], i + 1);

                        if (endQuote == -1) {
                            endQuote = length;
                        }
                        value = page.Substring(i + 1, endQuote - i - 1);
                        i = Math.Min(endQuote + 1, length);
                    } else {
                        int valueStart = i;
                        // An unquoted value ends only at whitespace or '>', so "href=a/b" keeps
                        // its slash.
                        while (i < length && !char.IsWhiteSpace(page[i]) && page[i] != '>') {
                            i++;
                        }
                        value = page.Substring(valueStart, i - valueStart);
                    }
                }
                // An attribute with no '=' gets an empty value, e.g. "checked".
                node.setAttribute(attribute, WebUtility.HtmlDecode(value));
            }
            // One past the '>', or the page length when the tag is never closed. The node's text
            // is the tag's raw source, brackets included.
            int end = Math.Min(i + 1, length);
            node.setText(page.Substring(open, end - open));
            nodes.Add(node);
            return end;
        }
    }
}
