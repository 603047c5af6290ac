/*
 * Receives progress callbacks for an update of sites, covering each site's item count and the
 * start and completion of each site and item.
 */
using com.ellerix.feeds;

namespace com.ellerix.rss {
    public interface UpdateProgress {
        void initialize(Sites sites);
        void starting(Site site);
        void setItemCount(Site site, int items);
        void starting(Site site, Item item);
        void completed(Site site, Item item);
        void completed(Site site);
        void deinitialize();
    }
}
