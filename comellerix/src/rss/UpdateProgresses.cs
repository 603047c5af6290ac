/*
 * Provides three implementations of the update progress callbacks: one fans each call out to a
 * list of other progresses, one prints to the console and one writes to a log4net logger. A caller
 * that wants several outputs adds them to the fan-out and passes it to the updater as its single
 * progress. Every callback acts at once, so output follows the updater's call order: initialize,
 * then for each site starting, item count, each item's starting and completed, the site's
 * completed, and finally deinitialize.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using com.ellerix.feeds;

namespace com.ellerix.rss {
    /// <summary>
    /// Passes every call to each added progress, in the order they were added.
    /// </summary>
    public class MultiUpdateProgress : UpdateProgress {
        /// <summary>
        /// Targets in insertion order; a progress added twice gets every call twice. The list has
        /// no lock, so adds belong before the update starts calling through.
        /// </summary>
        private List<UpdateProgress> progresses = new List<UpdateProgress>();

        public void add(UpdateProgress progress) { progresses.Add(progress); }

        /// <summary>
        /// Exceptions are not caught here, so a target that throws ends the loop and the targets
        /// after it miss that call.
        /// </summary>
        public void initialize(Sites sites) { foreach (UpdateProgress p in progresses) p.initialize(sites); }
        public void starting(Site site) { foreach (UpdateProgress p in progresses) p.starting(site); }
        public void setItemCount(Site site, int items) { foreach (UpdateProgress p in progresses) p.setItemCount(site, items); }
        public void starting(Site site, Item item) { foreach (UpdateProgress p in progresses) p.starting(site, item); }
        public void completed(Site site, Item item) { foreach (UpdateProgress p in progresses) p.completed(site, item); }
        public void completed(Site site) { foreach (UpdateProgress p in progresses) p.completed(site); }
        public void deinitialize() { foreach (UpdateProgress p in progresses) p.deinitialize(); }
    }

    /// <summary>
    /// Writes the progress of an update to the console.
    /// </summary>
    public class ConsoleUpdate : UpdateProgress {
        public void initialize(Sites sites) { Console.WriteLine("Updating " + sites.getSites().Count + " sites."); }
        public void starting(Site site) { Console.WriteLine("Processing " + site.getURL()); }
        /// <summary>
        /// Omits the site URL because it prints right after that site's Processing line; item lines
        /// share the same two-space indent.
        /// </summary>
        public void setItemCount(Site site, int items) { Console.WriteLine("  " + items + " items"); }
        public void starting(Site site, Item item) { Console.WriteLine("  Processing " + item.getURL()); }
        public void completed(Site site, Item item) { Console.WriteLine("  Completed " + item.getURL()); }
        public void completed(Site site) { Console.WriteLine("Completed " + site.getURL()); }
        public void deinitialize() { Console.WriteLine("Update complete."); }
    }

    /// <summary>
    /// Logs the progress of an update.
    /// </summary>
    public class LogUpdate : UpdateProgress {
        /// <summary>
        /// Logger named after the declaring type, found by reflection once when the class
        /// initializes.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void initialize(Sites sites) { log.Info("Updating " + sites.getSites().Count + " sites."); }
        public void starting(Site site) { log.Info("Processing " + site.getURL()); }
        /// <summary>
        /// Unlike the console output, this line names the site so it reads on its own in the log.
        /// </summary>
        public void setItemCount(Site site, int items) { log.Info(site.getURL() + " has " + items + " items"); }
        public void starting(Site site, Item item) { log.Info("Processing " + item.getURL()); }
        public void completed(Site site, Item item) { log.Info("Completed " + item.getURL()); }
        public void completed(Site site) { log.Info("Completed " + site.getURL()); }
        public void deinitialize() { log.Info("Update complete."); }
    }
}
