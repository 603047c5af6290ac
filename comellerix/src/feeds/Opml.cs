/*
 * Holds an OPML outline list: a title and a tree of Outline entries, read from a parsed
 * XmlDocument or supplied directly, and written back as an XmlDocument. The reading constructor
 * looks only at the opml root's head and body children; everything else is logged at debug level
 * and ignored. Counting and XML output recurse through each Outline's children.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

using log4net;
using com.ellerix.engine;
using com.ellerix.networking;

namespace com.ellerix.feeds
{
  public class OPML : Feed {

    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Stays null when the document has no head title, and toXml then writes no title element.
    /// </summary>
    private string title;
	  private List<Outline> outlines = new List<Outline>();
    
    public OPML(URL documentURL, XmlDocument doc) {
      foreach (XmlNode node in doc.ChildNodes) {
        if (node.LocalName.Equals("opml")) {
          foreach (XmlNode child in node.ChildNodes) {
            if (child.LocalName.Equals("head")) {
              foreach (XmlNode childElement in child.ChildNodes) {
                if (childElement.LocalName.Equals("title")) {
                  // A later title element overwrites an earlier one.
                  title = XML.getTextChild(childElement);
                } else {
                  log.Debug("Ignoring " + child.LocalName + " child element " + childElement.LocalName);
                }
              }
            } else if (child.LocalName.Equals("body")) {
              foreach (XmlNode childOutline in child.ChildNodes) {
                if (childOutline.LocalName.Equals("outline")) {
                  // Outline's constructor reads nested outline elements itself, so only top-level
                  // ones are handled here.
                  outlines.Add(new Outline(childOutline as XmlElement));
                } else {
                  log.Debug("Ignoring " + child.LocalName + " child element " + childOutline.LocalName);
                }
              }           
            } else {
              log.Debug("Ignoring " + node.LocalName + " child element " + child.LocalName);
            }
          }
        } else {
          log.Debug("Ignoring root element " + node.LocalName);
        }
      }
	  }

    /// <summary>
    /// The given list is stored, not copied, so later changes to it show through.
    /// </summary>
    public OPML(string title, List<Outline> outlines) {
      this.title = title;
      this.outlines = outlines;
	  }
    
    #region IEnumerable Members

    /// <summary>
    /// Enumerates only the top-level outlines.
    /// </summary>
    public System.Collections.IEnumerator GetEnumerator() {
      return outlines.GetEnumerator();
    }
    
    #endregion

    /// <summary>
    /// Counts outlines at every depth: two top-level outlines, one with three childless children,
    /// give 2 + 3 = 5.
    /// </summary>
    public int getNumberOfItems() {
			int count = outlines.Count;
			foreach (Outline outline in outlines) {
				count += outline.getNumberOfItems();
			}
			return count;
		}

    public string getTitle()
    {
			return title;
		}
    
    public string getDescription()
    {
			return "";
		}
    
		public string getType()
    {
			return "OPML";
		}

    /// <summary>
		/// Create an XmlDocument version of this OPML file.
		/// </summary>
		/// <returns>XmlDocument containing the parsed opml document.</returns>
		public XmlDocument toXml () {
			XmlDocument xmlDoc = new XmlDocument();
			
			XmlNode xmlDeclaration = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
			xmlDoc.AppendChild(xmlDeclaration);
			XmlElement root = xmlDoc.CreateElement("", "opml", "");
			XmlAttribute attrib = xmlDoc.CreateAttribute("version");
			attrib.Value = "1.1";
			root.SetAttributeNode(attrib);
			xmlDoc.AppendChild(root);

			XmlNode head = xmlDoc.CreateElement("", "head", "");
			root.AppendChild(head);
			// head is always written, but title only when non-empty.
			if ((title != null) && (title.Length != 0)) {
				XmlNode titleNode = xmlDoc.CreateElement("title");
				titleNode.AppendChild(xmlDoc.CreateTextNode(title));
				head.AppendChild(titleNode);
			}

			XmlNode bodyNode = xmlDoc.CreateElement("", "body", "");
			root.AppendChild(bodyNode);
			
			foreach (Outline outline in outlines) {
				bodyNode.AppendChild(outline.toXml(xmlDoc));
			}

			return xmlDoc;
		}

  }
}
