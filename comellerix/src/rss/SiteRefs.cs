using System;
using System.Collections.Generic;

namespace com.ellerix.rss {
    /// <summary>
    /// Which sites refer to which saved file, read from the live site list, so a file that two
    /// sites saved is only deleted when the last of them lets it go.
    /// </summary>
    public class SiteRefs {
        private List<Site> sites;

        public SiteRefs(List<Site> sites) {
            this.sites = sites;
        }

        public bool isReferencedByOthers(Site site, String file) {
            foreach (Site other in sites) {
                if (other != site && other.refersTo(file)) {
                    return true;
                }
            }
            return false;
        }
    }
}
