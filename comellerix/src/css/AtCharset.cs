using System;

namespace com.ellerix.css
{
    /// <summary>
    /// <para>The '@charset' At Rule.</para>
    /// <para>http://www.w3.org/TR/REC-CSS2/syndata.html</para>
    /// </summary>
    public class AtCharset : AtRule
    {
        private string charset;

        /// <summary>
        /// Create an '@charst' At Rule.
        /// </summary>
        /// <param name="data">The entire '@charset' At Rule.</param>
        public AtCharset(String data) : base("charset")
        {
            // The data is the rule text after the keyword, so leading whitespace is skipped first.
            int length = data.Length;
            int pos = 0;

            // Whitespace
            pos = CSS.advanceString(data, pos, length, true);

            if (pos == length)
            {
                throw new Exception("Expected a charset definition");
            }

            // Pos the character set
            int charSetEnds = CSS.advanceString(data, pos, length, false);

            // Only the first non-whitespace run is kept; anything after it is ignored.
            charset = data.Substring(pos, charSetEnds - pos);
            pos = charSetEnds;

            // Whitespace
            if (pos != length) pos = CSS.advanceString(data, pos, length, true);
        }

        /// <summary>
        /// Get the character set.
        /// </summary>
        /// <returns>The character set is returned.</returns>
        public string getCharacterSet()
        {
            return charset;
        }

        public override string toCSS()
        {
            return "@" + getName() + " " + charset + ";";
        }
    }
}
