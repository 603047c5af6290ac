namespace com.ellerix.css
{
    /// <summary>
    /// <para>Unknown At Rule.</para>
    /// <para>http://www.w3.org/TR/REC-CSS2/syndata.html#at-rules</para>
    /// </summary>
    public class AtUnknown : AtRule
    {
        private string rule;

        /// <summary>
        /// Create an Unknown At Rule.
        /// </summary>
        /// <param name="fullRule">The entire At Rule.</param>
        public AtUnknown(string fullRule)
            : base(null)
        {
            // The full text is kept as given and written back unchanged.
            rule = fullRule;
        }

        public override string toCSS()
        {
            return rule;
        }
    }
}
