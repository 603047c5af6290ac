using System;

namespace com.ellerix.rss {
    /// <summary>
    /// The stored text of an IndexDescriptions value: "none", "both", "new" or "old".
    /// </summary>
    public class IndexDescriptionsUtilities {
        /// <summary>
        /// Case is ignored; any other text throws.
        /// </summary>
        public static IndexDescriptions fromString(String text) {
            return (IndexDescriptions)Enum.Parse(typeof(IndexDescriptions), text.Trim(), true);
        }

        public static String toString(IndexDescriptions desc) {
            return desc.ToString().ToLower();
        }
    }
}
