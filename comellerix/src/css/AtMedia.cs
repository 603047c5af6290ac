using System;
using System.Collections.Generic;
using System.Text;
using com.ellerix.engine;

namespace com.ellerix.css
{
    /// <summary>
    /// <para>The '@media' At Rule.</para>
    /// <para>http://www.w3.org/TR/REC-CSS2/media.html#at-media-rule</para>
    /// </summary>
    public class AtMedia : AtRule
    {
        private StringList media;
        private List<Rule> rules;

        /// <summary>
        /// Create an '@media' At Rule.
        /// </summary>
        /// <param name="data">The entire '@media' At Rule in CSS.</param>
        public AtMedia(string data) : base("media")
        {
            this.media = new StringList();
            this.rules = new List<Rule>();

            int length = data.Length;
            // The text after the keyword must contain a media list followed by an opening brace.
            int pos = CSS.advanceString(data, 0, length, true);

            if (pos == length)
            {
                throw new Exception("@Media is missing a bracket");
            }

            bool brace = false;

            // Media list
            do
            {
                int curr = pos;

                pos = CSS.advanceString(data, curr, length, false, true, false, false, true, false, false);

                // A run ending in '{' ends the media list; stepping back leaves pos on the brace
                // for the body parse.
                if (pos != length && data[pos - 1] == '{')
                {
                    brace = true;
                    pos--;
                }

                // Empty runs, such as a brace directly after whitespace, add no medium.
                String med = "";

                // Position past the comma
                if (curr < pos)
                {
                    med = data.Substring(curr, pos - curr).Trim();
                }

                // Whitespace
                pos = CSS.advanceString(data, pos, length, true);

                // The media list needs to end with a brace
                if (pos == length)
                {
                    throw new Exception("@Media is missing a bracket");
                }

                // Save media
                if (med.Length != 0)
                {
                    media.add(StringList.makeList(med, ',', true).ToString(" ").Trim());
                }
            } while (!brace);

            // Skip over the bracket and whitespace
            pos = CSS.advanceString(data, pos, length, true);

            // The number of characters to the ending bracket
            int bracEnded = CSS.advanceString(data, pos, length, false, false, false, false, false, false, true);

            if (bracEnded == -1)
            {
                throw new Exception("@Media is missing a bracket");
            }

            // Stepping back leaves bracEnded on the closing brace so the body loop stops before
            // it.
            bracEnded--;

            // Skip over the opening bracket
            pos++;
            pos = CSS.advanceString(data, pos, length, true);

            while (pos != bracEnded)
            {
                bool ignore = false;
                // Each rule ends at its own closing brace, searched only inside the body.
                int endOfRule = CSS.advanceString(data, pos, bracEnded, false, false, false, false, false, false, true);

                if (endOfRule == -1)
                {
                    throw new Exception("Invalid Rule definition in @media");
                }
                
                // Extract Rule in CSS
                String ruleDef = data.Substring(pos, endOfRule - pos);

                if (ruleDef.Length == 0)
                {
                    ignore = true;
                }

                // Nested at-rules inside @media are skipped rather than parsed as rule sets.
                if (ruleDef.StartsWith("@"))
                {
                    ignore = true;
                }

                // A rule that fails to parse is dropped silently so the remaining rules in the
                // block are still kept.
                try
                {
                    if (!ignore)
                    {
                        rules.Add(new Rule(ruleDef));
                    }
                }
                catch (Exception)
                {
                    // This is ok, there could be @rules in here
                }

                pos = CSS.advanceString(data, endOfRule, bracEnded, true);
            }

            // Skip over the closing bracket
            bracEnded++;
            pos = CSS.advanceString(data, bracEnded, length, true);

            // Done
        }

        /// <summary>
        /// Check if this '@media' At Rule applies to the given medium type.
        /// </summary>
        /// <param name="medium">Medium type must be one of the String constants in the Engine class.</param>
        /// <returns>True if this '@media' At Rule applies to the passed medium type otherwise false.</returns>
        /// <seealso cref="com.ellerix.engine.Engine">com.ellerix.engine.Engine</seealso>
        public bool hasMedium(string medium)
        {
            if (media.findIgnoreCase("all") != -1)
            {
                return true;
            }

            return media.findIgnoreCase(medium) != -1;
        }

        /// <summary>
        /// Get the StringList of media types that this '@media' At Rule applies to.
        /// </summary>
        /// <returns>The StringList of media types is returned.</returns>
        public StringList getMedia()
        {
            return media;
        }

        /// <summary>
        /// Get the List containing all of the <code>Rules</code> that are defined in this '@media' At Rule.
        /// </summary>
        /// <returns>Returns the List containing all the <code>Rules</code>.</returns>
        public List<Rule> getRules()
        {
            return rules;
        }

        /// <summary>
        /// Check with Selector matches for this '@media' At Rule.
        /// </summary>
        /// <param name="selector">Element Selector.</param>
        /// <returns>The List of <code>Rule</code> objects that apply to the passed Selector between this '@media' At Rule.</returns>
        public List<Rule> matches(string selector)
        {
            List<Rule> matches = new List<Rule>();

            foreach (Rule rule in rules)
            {
                if (rule.matches(selector))
                {
                    matches.Add(rule);
                }
            }

            return matches;
        }

        public override string toCSS()
        {
            StringBuilder sb = new StringBuilder();
            
            sb.Append(" {\n");
            
            foreach (Rule rule in rules)
            {
                sb.Append(rule.toCSS());
            }

            sb.Append("\n}");

            // The media are joined with ", " and the rules follow inside one pair of braces.
            return "@" + getName() + " " + media.ToString(", ") + sb.ToString();
        }
    }
}
