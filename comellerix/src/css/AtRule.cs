namespace com.ellerix.css
{
    /// <summary>
    /// <para>Base class for the At Rules, contains that which is shared among all.</para>
    /// <para>http://www.w3.org/TR/REC-CSS2/syndata.html</para>
    /// </summary>
    public abstract class AtRule
    {
        /// <summary>
        /// Null for AtUnknown, which keeps its raw text instead of a name.
        /// </summary>
        private string name;

        /// <summary>
        /// This function should return the defined At Rule in CSS format.
        /// </summary>
        public abstract string toCSS();

        /// <summary>
        /// Create an At Rule of give name.
        /// </summary>
        protected AtRule(string name)
        {
            // The name is stored without the leading '@'; toCSS implementations add it back.
            this.name = name;
        }

        /// <summary>
        /// Get the At Rule name.
        /// </summary>
        /// <returns>The name of the At Rule is returned.</returns>
        public string getName()
        {
            return name;
        }
    }
}
