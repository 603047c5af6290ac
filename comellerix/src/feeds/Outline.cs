using System;
using System.Xml;
using System.Collections.Generic;
using System.Web;
using System.Reflection;

using log4net;
using com.ellerix.engine;
using com.ellerix.networking;

namespace com.ellerix.feeds
{
	/// <summary>
	/// One OPML outline element: its attributes and nested outline children, forming a tree.
	/// </summary>
	public class Outline
	{
	  private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string title = null;
		private string text = null;
		private string description = null;
		private string type = null;
		private URL url = null, htmlUrl = null, xmlUrl = null;
		private List<Outline> children = new List<Outline>();

		public Outline (XmlElement element)
		{
			this.text = extractAttribute(element, "text");
			this.title = extractAttribute(element, "title");
			this.description = extractAttribute(element, "description");
			this.type = extractAttribute(element, "type");
			this.url = extractUrlAttribute(element, "url");
			this.htmlUrl = extractUrlAttribute(element, "htmlUrl");
			this.xmlUrl = extractUrlAttribute(element, "xmlUrl");

			// Only child elements named outline become children; text and other elements are
			// logged and skipped.
			foreach (XmlNode childNode in element.ChildNodes) {
				if ((childNode is XmlElement) && childNode.LocalName.Equals("outline")) {
					children.Add(new Outline(childNode as XmlElement));
				} else {
					log.Debug("Ignoring " + childNode.LocalName);
				}
			}
		}

		public Outline (
			string text, string title, string description, string type,
			URL url, URL htmlUrl, URL xmlUrl, List<Outline> children) {
			this.text = text;
			this.title = title;
			this.description = description;
			this.type = type;
			this.url = url;
			this.htmlUrl = htmlUrl;
			this.xmlUrl = xmlUrl;
			// A null children list keeps the empty list, so enumeration and counting never meet
			// null.
			if (children != null) {
				this.children = children;
			}
		}

		private string extractAttribute (XmlElement element, string attribute) {
			// GetAttribute returns an empty string for a missing attribute, so the result here is
			// empty rather than absent.
			string returnValue = element.GetAttribute(attribute);
			if (returnValue == null) {
				return "";
			}
			return returnValue;
		}

		private URL extractUrlAttribute (XmlElement element, string attribute) {
			string urlValue = extractAttribute(element, attribute);
			// Missing and malformed URL attributes both become null.
			if (urlValue.Length == 0) {
				return null;
			}
			try {
				return new URL(urlValue);
			} catch (MalformedURLException ex) {
				log.Debug("URL referenced, " + urlValue + ", is invalid for " + attribute + ".", ex);
				return null;
			}
		}

		/// <summary>
		/// Gets the item's title as found within the RSS/RDF
		/// document.
		/// </summary>
		/// <returns>String value</returns>
		public string getTitle () 
		{
			return title;
		}

		/// <summary>
		/// Gets the item's plain text title as found within the RSS/RDF
		/// document.
		/// 
		/// This is the OPML specific "text" field.
		/// </summary>
		/// <returns>String value</returns>
		public string getText () 
		{
			return text;
		}

		/// <summary>
		/// Gets the item's RSS/RDF description.
		/// </summary>
		/// <returns>description</returns>
		public string getDescription () 
		{
			return description;
		}

		/// <summary>
		/// Gets the item's type.  If this value is set in the RSS/RDF
		/// document then that value is returned.  Otherwise, what is
		/// set in the RSS/RDF constructor is returned.
		/// </summary>
		/// <returns>value of type</returns>
		public string getType () 
		{
			return type;
		}

		/// <summary>
		/// Gets the URL of the referenced RSS/RDF document or link.
		/// </summary>
		/// <returns>url</returns>
		public URL getUrl () 
		{
			return url;
		}

		/// <summary>
		/// Gets the URL for this RSS/RDF document found in the element
		/// of the document or default.xml.
		/// </summary>
		/// <returns>url</returns>
		public URL getHtmlUrl () 
		{
			return htmlUrl;
		}
    public URL getXmlUrl()
    {
			return xmlUrl;
		}

    #region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			return children.GetEnumerator();
		}

    #endregion

    public bool hasChildren() {
			return !(children.Count == 0);
		}

		/// <summary>
		/// Counts all descendants, not this outline itself: a node with two children, each with one
		/// child, gives 4.
		/// </summary>
		public int getNumberOfItems() {
			int count = children.Count;
			foreach (Outline outline in children) {
				count += outline.getNumberOfItems();
			}
			return count;
		}

		/// <summary>
		/// Create a XmlElement version of this outline object.
		/// 
		/// This only creates the outline and all it's children and not the body element.
		/// </summary>
		/// <returns>XmlElement for outline and all it's children.</returns>
		public XmlElement toXml (XmlDocument xmldoc) {
			// Empty text attributes and null URLs are omitted, so reading the result back yields
			// the same values.
			XmlElement element = xmldoc.CreateElement("", "outline", "");
			XmlAttribute attribute = null;
			if ((text != null) && (text.Length != 0)) {
				attribute = xmldoc.CreateAttribute("text");
				attribute.Value = text;
				element.SetAttributeNode(attribute);
			}
			if ((title != null) && (title.Length != 0)) {
				attribute = xmldoc.CreateAttribute("title");
				attribute.Value = title;
				element.SetAttributeNode(attribute);
			}
			if ((description != null) && (description.Length != 0)) {
				attribute = xmldoc.CreateAttribute("description");
				attribute.Value = description;
				element.SetAttributeNode(attribute);
			}
			if ((type != null) && (type.Length != 0)) {
				attribute = xmldoc.CreateAttribute("type");
				attribute.Value = type;
				element.SetAttributeNode(attribute);
			}
			if (url != null) {
				attribute = xmldoc.CreateAttribute("url");
				attribute.Value = url.ToString();
				element.SetAttributeNode(attribute);
			}
			if (htmlUrl != null) {
				attribute = xmldoc.CreateAttribute("htmlUrl");
				attribute.Value = htmlUrl.ToString();
				element.SetAttributeNode(attribute);
			}
			if (xmlUrl != null) {
				attribute = xmldoc.CreateAttribute("xmlUrl");
				attribute.Value = xmlUrl.ToString();
				element.SetAttributeNode(attribute);
			}
			foreach (Outline outlineChild in children) {
				element.AppendChild(outlineChild.toXml(xmldoc));
			}

			return element;
		}

	}
}
