using System;
using System.Collections.Generic;
using System.Text;
using com.ellerix.engine;

namespace com.ellerix.css
{
    /// <summary>
    /// <para>Represents a CSS Rule.</para>
    /// <para>http://www.w3.org/TR/REC-CSS2/cascade.html#rule-sets</para>
    /// </summary>
    public class Rule
    {
        private StringList selector;
        private List<Property> properties;

        /// <summary>
        /// Convenience method for parsing normal style Rules.
        /// </summary>
        /// <param name="rule">CSS Rule.</param>
        public Rule(string rule)
            : this(rule, false)
        {

        }

        /// <summary>
        /// Parse a CSS Rule. If the attribute parameter is true then the string should be in the format
        /// 'property1: value1; property2: value2; ...'
        /// </summary>
        /// <param name="rule">CSS Rule.</param>
        /// <param name="attribute">If this is an HTML 'style' attribute.</param>
        public Rule(string rule, bool attribute)
        {
            this.selector = new StringList();

            if (!attribute)
            {
                // Selector runs are gathered until the opening brace; text between commas becomes
                // one selector.
                int length = rule.Length;
                string selectorText = "";
                bool brace = false;
                int pos = 0;

                // Whitespace
                pos = CSS.advanceString(rule, pos, length, true);

                do
                {
                    int start = pos;

                    pos = CSS.advanceString(rule, start, length, false, true, false, false, true, false, false);

                    if (selectorText.Length > 0)
                    {
                        selectorText += " ";
                    }

                    // Stepping back leaves pos on the brace, which the declaration parse below
                    // skips with pos + 1.
                    if (pos != length && rule[pos - 1] == '{')
                    {
                        brace = true;
                        pos--;
                    }

                    if (start < pos)
                    {
                        selectorText += rule.Substring(start, pos - start).Trim();
                    }

                    pos = CSS.advanceString(rule, pos, length, true);

                    // Running out of text before the brace means the rule has no declaration
                    // block.
                    if (pos == length)
                    {
                        throw new Exception("Rule Has No Bracket");
                    }

                    // A selector is finished when the text so far ends in a comma or the brace was
                    // reached.
                    if (selectorText.EndsWith(",") || brace)
                    {
                        // makeList splits on commas, and the pieces are rejoined with spaces to
                        // store one selector.
                        this.selector.add(StringList.makeList(selectorText, ',', true).ToString(" ").Trim());
                        selectorText = "";
                    }
                } while (!brace);

                this.properties = Property.initializeProperties(rule.Substring(pos + 1));
            }
            else
            {
                // Style attribute text has no selector or braces, so the whole string is
                // declarations.
                this.properties = Property.initializeProperties(rule);
            }

            // Done
        }

        /// <summary>
        /// Get the Selectors for this rule.
        /// </summary>
        /// <returns>Selectors.</returns>
        /// <seealso href="http://www.w3.org/TR/REC-CSS2/selector.html">CSS Selectors</seealso>
        public StringList getSelectors()
        {
            return this.selector;
        }

        /// <summary>
        /// Get the Properties of this Rule.
        /// </summary>
        /// <returns>Properties.</returns>
        public List<Property> getProperties()
        {
            return this.properties;
        }

        /// <summary>
        /// Get the Property that corresponds to the name passed.
        /// </summary>
        /// <param name="property">Property Name.</param>
        /// <returns>Property if found, otherwise null.</returns>
        public Property getProperty(string property)
        {
            property = property.ToLower();

            foreach (Property p in this.properties)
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
        /// Does this Rule match the passed in selector.
        /// </summary>
        /// <param name="selector">CSS Selector.</param>
        /// <returns>True if matches, otherwise false.</returns>
        public bool matches(string selector)
        {
            // The selector is normalized the same way as the stored selectors before the exact,
            // case-sensitive lookup.
            selector = StringList.makeList(selector).ToString(" ");

            return this.selector.find(selector) != -1;
        }

        /// <summary>
        /// Write the Rule back out in CSS format.
        /// </summary>
        /// <param name="attribute">If this is an HTML attribute.</param>
        /// <returns>The Rule in CSS.</returns>
        public string toCSS(bool attribute)
        {
            StringBuilder sb = new StringBuilder();
            
            if (!attribute)
            {
                sb.Append(this.selector.ToString(", "));
                sb.Append(" {\n");
            }
            
            foreach (Property p in this.properties)
            {
                // Declarations are written back to back with no separator between them.
                sb.Append(p.toCSS());
            }
            
            if (!attribute)
            {
                sb.Append("\n}\n\n");
            }

            return sb.ToString();
        }

        public string toCSS()
        {
            return toCSS(false);
        }
    }
}
