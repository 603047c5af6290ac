/*
 * Fans synchronization events out to subscribed observers. The single instance joins a
 * SynchronizationObserverList through initialize, and each event it then receives is wrapped in a
 * delegate and handed to send. Subscribe, unsubscribe and send all lock the same instance, so
 * other threads cannot change the list during a delivery. A subscriber whose call throws is logged
 * and removed, and the rest still get the event.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace com.ellerix.rss.activesync {
    /// <summary>
    /// Joins the service's observer list and passes every event on to each subscriber. A
    /// subscriber that fails, such as a viewer in a process that has gone, is dropped, so the sync
    /// goes on.
    /// </summary>
    class CorbaServerSynchronizationObserver : SynchronizationObserver {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created when the class is first used, so every caller of getInstance shares one
        /// subscriber list.
        /// </summary>
        private static CorbaServerSynchronizationObserver instance = new CorbaServerSynchronizationObserver();

        private List<SynchronizationObserver> subscribers = new List<SynchronizationObserver>();

        public static CorbaServerSynchronizationObserver getInstance() {
            return instance;
        }

        /// <summary>
        /// Until this runs, no events reach the instance and subscribers hear nothing.
        /// </summary>
        public void initialize(SynchronizationObserverList list) {
            list.add(this);
        }

        public void subscribe(SynchronizationObserver observer) {
            lock (this) {
                subscribers.Add(observer);
            }
        }

        /// <summary>
        /// Compares references only: asking a remote observer whether it equals another would
        /// call that observer, which may be gone.
        /// </summary>
        public void unsubscribe(SynchronizationObserver observer) {
            lock (this) {
                // Removes every entry holding this reference, so a duplicate subscription goes at
                // once.
                subscribers.RemoveAll(delegate(SynchronizationObserver o) { return Object.ReferenceEquals(o, observer); });
            }
        }

        private delegate void Event(SynchronizationObserver observer);

        private void send(Event e) {
            lock (this) {
                // Loops over a copy because unsubscribe below removes from the list, and changing
                // a List during its own foreach would throw.
                foreach (SynchronizationObserver observer in subscribers.ToArray()) {
                    try {
                        e(observer);
                    } catch (Exception ex) {
                        log.Warn("Dropping an observer that failed: " + ex.Message, ex);
                        // Taking the lock again here works because the thread already holds it and
                        // the lock is reentrant.
                        unsubscribe(observer);
                    }
                }
            }
        }

        public void changeStatus(string status) { send(delegate(SynchronizationObserver o) { o.changeStatus(status); }); }
        public void start() { send(delegate(SynchronizationObserver o) { o.start(); }); }
        public void setLastError(string error) { send(delegate(SynchronizationObserver o) { o.setLastError(error); }); }
        public void setDirectoryCount(int count) { send(delegate(SynchronizationObserver o) { o.setDirectoryCount(count); }); }
        public void processingDirectory(string name) { send(delegate(SynchronizationObserver o) { o.processingDirectory(name); }); }
        public void copyingFile(string name, string reason) { send(delegate(SynchronizationObserver o) { o.copyingFile(name, reason); }); }
        public void removingFile(string file) { send(delegate(SynchronizationObserver o) { o.removingFile(file); }); }
        public void removingDirectory(string directory) { send(delegate(SynchronizationObserver o) { o.removingDirectory(directory); }); }
        public void complete() { send(delegate(SynchronizationObserver o) { o.complete(); }); }
    }
}
