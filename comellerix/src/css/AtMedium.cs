using System;

namespace com.ellerix.css
{
    /// <summary>
    /// <para>The '@medium' At Rule.</para>
    /// <para>http://www.w3.org/TR/REC-CSS2/media.html#at-medium-rule</para>
    /// </summary>
    public class AtMedium : AtRule
    {
        private string media;

        /// <summary>
        /// Create a '@medium' At Rule.
        /// </summary>
        /// <param name="data">Entire '@medium' At Rule in CSS.</param>
        public AtMedium(String data)
            : base("medium")
        {
            int length = data.Length;
            int pos = 0;

            // Whitespace
            pos = CSS.advanceString(data, pos, length, true);

            if (pos == length)
            {
                throw new Exception("Expected Medium Definition");
            }

            // Position the character set
            int mediumEnds = CSS.advanceString(data, pos, length, false);

            // As with @charset, only the first non-whitespace run is stored as the medium.
            media = data.Substring(pos, mediumEnds - pos);
            pos = mediumEnds;

            // Whitespace
            if (pos != length) pos = CSS.advanceString(data, pos, length, true);
        }

        public override string toCSS()
        {
            return "@" + getName() + " " + media + ";";
        }
    }
}
