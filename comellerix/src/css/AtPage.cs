using System;
using System.Collections.Generic;
using System.Text;

namespace com.ellerix.css
{
    /// <summary>
    /// <para>The '@page' At Rule.</para>
    /// <para>http://www.w3.org/TR/REC-CSS2/page.html#page-box</para>
    /// </summary>
    public class AtPage : AtRule
    {
        private List<Property> properties;
        /// <summary>
        /// Stays empty when no pseudo-page selector such as ":first" appears before the brace.
        /// </summary>
        private string pseudoPage = "";
        
        /// <summary>
        /// Create a '@page' At Rule.
        /// </summary>
        /// <param name="data">Entire '@page' At Rule in CSS.</param>
        public AtPage(string data)
            : base("page")
        {
            int length = data.Length;
            int pos = CSS.advanceString(data, 0, length, true);

            // Brace
            if (pos == length)
            {
                throw new Exception("Page Has No Bracket");
            }

            // Stops at whitespace or at an opening brace, whichever comes first.
            int end = CSS.advanceString(data, pos, length, false, true, false, false, true, false, false);

            // When the run ended on the brace, stepping back excludes it from the pseudo-page
            // text.
            if (end != length && data[end - 1] == '{')
            {
                end--;
            }

            // Page Selectors
            if (pos != end)
            {
                pseudoPage = data.Substring(pos, end - pos);
            }

            // Whitespace
            if (end != length && (end == 0 || data[end - 1] != '{'))
            {
                pos = CSS.advanceString(data, end, length, true);
            }

            // Default Ending Brace
            end = CSS.advanceString(data, pos, length, false, true, false, false, true, false, false);

            // The second scan must end on '{'; otherwise the text has no declaration block.
            if (data[end - 1] != '{')
            {
                throw new Exception("Expected Bracket");
            }

            // Everything after the brace is parsed as declarations; initializeProperties stops at
            // the closing brace.
            properties = Property.initializeProperties(data.Substring(pos + 1));

            // Done
        }

        /// <summary>
        /// Get all the Properties in this '@page' At Rule.
        /// </summary>
        /// <returns>List of Properties.</returns>
        public List<Property> getProperties()
        {
            return properties;
        }

        /// <summary>
        /// Get the Property that corresponds to the name passed.
        /// </summary>
        /// <param name="property">Property Name.</param>
        /// <returns>Property if found, otherwise null.</returns>
        public Property getProperty(string property)
        {
            // Names are compared case-insensitively; the first match in declaration order wins.
            property = property.ToLower();
            
            foreach (Property p in properties)
            {
                if (property.CompareTo(p.getProperty().ToLower()) == 0)
                {
                    return p;
                }
            }

            // Not found
            return null;
        }

        /// <summary>
        /// Get the Pseudo-Page for this '@page' At Rule.
        /// </summary>
        /// <returns>Pseudo-Page that this At Rule applies to.</returns>
        public string getPseudoPage()
        {
            return pseudoPage;
        }

        /// <summary>
        /// Check if this '@page' At Rule is for the right pseudo-page.
        /// </summary>
        /// <returns>True if this '@page' is for the right page oterhwise false.</returns>
        public bool isRight()
        {
            // The comparisons are case-insensitive and need the leading colon, as in ":left".
            return pseudoPage.ToLower().CompareTo(":right") == 0;
        }

        /// <summary>
        /// Check if this '@page' At Rule is for the left pseudo-page.
        /// </summary>
        /// <returns>True if this '@page' is for the left page oterhwise false.</returns>
        public bool isLeft()
        {
            return pseudoPage.ToLower().CompareTo(":left") == 0;
        }

        /// <summary>
        /// Check if this '@page' At Rule is for the first page.
        /// </summary>
        /// <returns>True if this '@page' is for the first page oterhwise false.</returns>
        public bool isFirst()
        {
            return pseudoPage.ToLower().CompareTo(":first") == 0;
        }

        public override string toCSS()
        {
            string pp = "";
            if (pseudoPage.Length != 0)
            {
                pp = " " + pseudoPage;
            }

            StringBuilder sb = new StringBuilder();
            foreach (Property p in properties)
            {
                sb.Append(p.toCSS() + "\n");
            }

            return "@" + getName() + pp + " {\n" + sb + "}";
        }
    }
}
