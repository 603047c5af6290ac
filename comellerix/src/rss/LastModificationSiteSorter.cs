/*
 * Orders sites by last-modification time, largest first: Compare returns 1 when lhs is smaller, so
 * a site at 200 sorts before one at 100.
 */
using System.Collections.Generic;
using com.ellerix.feeds;

namespace com.ellerix.rss
{
	class LastModificationSiteSorter : IComparer<Site>
	{
		public LastModificationSiteSorter()
		{
		}

		#region IComparer<Site> members

		int IComparer<Site>.Compare(Site lhs, Site rhs) {
			if (lhs.getLastModificationTime() < rhs.getLastModificationTime()) {
				return 1;
			}
			if (lhs.getLastModificationTime() > rhs.getLastModificationTime()) {
				return -1;
			}
			return 0;
		}

		#endregion
	}
}
