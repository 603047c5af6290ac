using System;
using System.Collections.Generic;

namespace com.ellerix.html {
    /// <summary>
    /// A piece of an HTML document as it was read; text between tags is a plain Node.
    /// </summary>
    public class Node {
        private String text;

        public Node(String text) {
            this.text = text;
        }

        public String getText() { return text; }

        internal void setText(String text) {
            this.text = text;
        }
    }

    /// <summary>
    /// A tag with its attributes. Attribute names match whatever their case; a closing tag has a
    /// name starting with "/".
    /// </summary>
    public class HTMLNode : Node {
        private String tag;
        private Dictionary<String, String> attributes = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

        public HTMLNode(String text, String tag) : base(text) {
            this.tag = tag;
        }

        public String getTag() { return tag; }

        public bool hasAttribute(String name) {
            return attributes.ContainsKey(name);
        }

        /// <summary>
        /// An attribute written without a value reads as ""; a missing one as null.
        /// </summary>
        public String getAttribute(String name) {
            String value;

            return attributes.TryGetValue(name, out value) ? value : null;
        }

        internal void setAttribute(String name, String value) {
            attributes[name] = value;
        }
    }
}
