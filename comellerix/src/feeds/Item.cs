using System;
using com.ellerix.networking;

namespace com.ellerix.feeds {
    /// <summary>
    /// One entry of a feed: its title, the link to its page, its description (never null) and the
    /// URL of its enclosure, null when it has none.
    /// </summary>
    public class Item {
        private String title;
        private URL url;
        private String description;
        private URL enclosure;

        public Item(String title, URL url, String description, URL enclosure) {
            this.title = title == null ? "" : title;
            this.url = url;
            this.description = description == null ? "" : description;
            this.enclosure = enclosure;
        }

        public String getTitle() { return title; }
        public URL getURL() { return url; }
        public String getDescription() { return description; }
        public URL getEnclosureURL() { return enclosure; }
    }
}
