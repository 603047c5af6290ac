/*
 * Provides small helpers for reading System.Xml nodes: the joined direct text of an element, the
 * serialized markup of its children, and an attribute value that is "" when the attribute is
 * absent.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;

namespace com.ellerix.engine {
    public class XML {
        /// <summary>
        /// Only direct Text and CDATA children count, so &lt;a&gt;x&lt;b&gt;y&lt;/b&gt;z&lt;/a&gt;
        /// gives "xz".
        /// </summary>
        public static String getTextChild(XmlNode data) {
            StringBuilder builder = new StringBuilder();

            foreach (XmlNode node in data.ChildNodes) {
                if (node.NodeType == XmlNodeType.Text || node.NodeType == XmlNodeType.CDATA) {
                    builder.Append(node.Value);
                }
            }
            return builder.ToString();
        }
        /// <summary>
        /// Writes each child, text nodes included, through its own XmlTextWriter and joins the
        /// results into the inner markup.
        /// </summary>
        public static String getNodesAsString(XmlNode data) {
            StringBuilder builder = new StringBuilder();

            foreach (XmlNode node in data.ChildNodes) {
                StringWriter stringWriter = new System.IO.StringWriter();
                XmlWriter writer = new XmlTextWriter(stringWriter);

                node.WriteTo(writer);
                builder.Append(stringWriter.ToString());
            }

            return builder.ToString();
        }

        public static String getAttribute(XmlNode n, String attribute) {
            XmlAttribute a = n.Attributes[attribute];

            return a == null ? "" : a.Value;
        }
    }
}
