using System;
using System.Text;
using com.ellerix.engine;

namespace com.ellerix.css
{
    /// <summary>
    /// <para>The '@import' At Rule.</para>
    /// <para>http://www.w3.org/TR/REC-CSS2/cascade.html#at-import</para>
    /// </summary>
    public class AtImport : AtRule
    {
        private string url;
        private StringList media;

        /// <summary>
        /// Create the '@import' At Rule.
        /// </summary>
        /// <param name="data">Entire '@import' At Rule in CSS.</param>
        public AtImport(string data) : base("import")
        {
            // The media list starts empty, and an empty list means the import is written out with
            // no media.
            this.media = new StringList();

            this.url = "";
            int length = data.Length;
            int pos = 0;

            // Whitespace
            pos = CSS.advanceString(data, pos, length, true);

            if (pos == length)
            {
                throw new Exception("Excepted URL in @import");
            }

            // Position the URL
            StringBuilder sb = new StringBuilder();
            // getURL fills the builder with the URL text and returns the position just after it.
            pos = CSS.getURL(data, length, pos, sb);
            url = sb.ToString();

            // Remove Quotations
            if ((url.StartsWith("\"") && url.EndsWith("\"")) || (url.StartsWith("'") && url.EndsWith("'")))
            {
                url = url.Substring(1, url.Length - 2);
            }

            // Whitespace
            pos = CSS.advanceString(data, pos, length, true);

            // Position the media types
            while (pos != length)
            {
                int start = pos;
                // Each pass reads one run up to a comma or whitespace; makeList then drops the
                // comma, so "print, screen" yields print and screen.
                pos = CSS.advanceString(data, start, length, false, true, false, false, false, false, false);
                string med = data.Substring(start, pos - start);
                string medium = StringList.makeList(med, ',', true).at(0);

                if (medium.Length != 0)
                {
                    media.add(medium.ToLower());
                }
                
                // Whitespace
                pos = CSS.advanceString(data, pos, length, true);
            }
        }

        /// <summary>
        /// True if this import applies to the given medium, otherwise false.
        /// </summary>
        public bool hasMedium(string medium)
        {
            // An import listing no media or "all" applies to every medium regardless of the argument.
            if (media.size() == 0 || media.findIgnoreCase("all") != -1)
            {
                return true;
            }

            return media.findIgnoreCase(medium) != -1;
        }

        /// <summary>
        /// Get the URL to an external file.
        /// </summary>
        /// <returns>The URL to retrieve an external file.</returns>
        public String getURL()
        {
            return url;
        }

        /// <summary>
        /// Set the URL to the external file.
        /// </summary>
        /// <param name="url">The new URL to place in this '@import' At Rule.</param>
        public void setURL(string url)
        {
            this.url = url;
        }

        public override string toCSS()
        {
            return "@" + getName() + " url(" + url + ")" + ((media.size() != 0) ? (" " + media.ToString(", ")) : "") + ";";
        }
    }
}
