/*
 * Provides the observers that receive synchronization progress events, plus a remote-facing
 * manager through which outside observers subscribe to them. SynchronizationObserverList fans each
 * event out to its members under a lock, and LoggingSynchronizationObserver writes each event to
 * the log. MemorizingSynchronizationObserver keeps the latest status and error, together with the
 * directory count and processed directory names of the run in progress.
 * CorbaSynchronizationManager subscribes one of these to the shared server observer, so an
 * observer that joins mid-run can be brought up to date by replay.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using com.ellerix.engine;
using log4net;
using System.Reflection;

namespace com.ellerix.rss.activesync {
    /// <summary>
    /// Writes each event as one log line: errors go out at Warn, every other event at Info.
    /// </summary>
    public class LoggingSynchronizationObserver : SynchronizationObserver {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void changeStatus(string status) {
            log.Info("Synchronization Status Changed: " + status);
        }

        public void setLastError(string error) {
            log.Warn("Synchronization Error: " + error);
        }

        public void start() {
            log.Info("Starting the synchronization.");
        }

        public void setDirectoryCount(int count) {
            log.Info("Synchronization: " + count + " directories to process.");
        }

        public void processingDirectory(string name) {
            log.Info("Synchronization: Processing directory " + name);
        }

        public void copyingFile(string name, string reason) {
            log.Info("Synchronization: Copying file " + name + " because " + reason);
        }

        public void removingFile(string file) {
            log.Info("Synchronization: Removing file " + file);
        }

        public void removingDirectory(string directory) {
            log.Info("Synchronization: Removing directory " + directory);
        }

        public void complete() {
            log.Info("Synchronization is complete.");
        }

    }

    /// <summary>
    /// Keeps just enough state to rebuild an observer's view of a run. Copy and remove events are
    /// not kept, so replay cannot reproduce them.
    /// </summary>
    class MemorizingSynchronizationObserver : SynchronizationObserver {

        private string currentStatus = "";
        private string lastError = "";
        /// <summary>
        /// -1 means no run is in progress. setDirectoryCount sets a real count, and complete resets
        /// it to -1 and clears the names.
        /// </summary>
        private int directories = -1;
        private StringList directoriesProcessed = new StringList();

        public void changeStatus(string status) {
            currentStatus = status;
        }

        public void setLastError(string error) {
            lock (this) {
                lastError = error;
            }
        }

        public void start() {
            // do nothing
        }

        public void setDirectoryCount(int count) {
            lock (this) {
                directories = count;
            }
        }

        public void processingDirectory(string name) {
            lock (this) {
                directoriesProcessed.add(name);
            }
        }

        public void copyingFile(string name, string reason) {
            // ignore
        }

        public void removingFile(string file) {
            // ignore
        }

        public void removingDirectory(string directory) {
            // ignore
        }

        public void complete() {
            lock (this) {
                directories = -1;
                directoriesProcessed.clear();
            }
        }

        /// <summary>
        /// Status and last error are always sent; start, the count and the processed names are sent
        /// only while a run is in progress. For example, after setDirectoryCount(3) and processing
        /// a and b, the observer gets changeStatus, setLastError, start, setDirectoryCount(3),
        /// processingDirectory(a) and processingDirectory(b).
        /// </summary>
        public void replay(RSSSynchronization.SynchronizationObserver observer) {
            lock (this) {
                observer.changeStatus(currentStatus);
                observer.setLastError(lastError);

                if (directories != -1) {
                    observer.start();
                    observer.setDirectoryCount(directories);
                    foreach (string dir in directoriesProcessed) {
                        observer.processingDirectory(dir);
                    }
                }
            }
        }
    }

    class CorbaSynchronizationManager : MarshalByRefObject, RSSSynchronization.SynchronizationManager {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private MemorizingSynchronizationObserver replay = new MemorizingSynchronizationObserver();
        private ServiceStopper stop;

        /// <summary>
        /// Hands the list to the shared server observer and subscribes the memorizer there, which
        /// is the same place add subscribes remote observers.
        /// </summary>
        public CorbaSynchronizationManager(SynchronizationObserverList list, ServiceStopper stop) {
            this.stop = stop;


            CorbaServerSynchronizationObserver.getInstance().initialize(list);
            CorbaServerSynchronizationObserver.getInstance().subscribe(replay);
        }

        public override object InitializeLifetimeService() {
            // never expiring
            return null;
        }

        /// <summary>
        /// With updateToCurrent set, the new observer is subscribed first and then given the
        /// memorized state through replay.
        /// </summary>
        public void add(RSSSynchronization.SynchronizationObserver observer, bool updateToCurrent) {
            log.Info("Adding another observer; observer " + (updateToCurrent ? "wants" : "does not want") + " replay.");
            CorbaServerSynchronizationObserver.getInstance().subscribe(observer);

            if (updateToCurrent) {
                replay.replay(observer);
            }
        }

        public void remove(RSSSynchronization.SynchronizationObserver observer) {
            log.Info("Removing an observer.");
            CorbaServerSynchronizationObserver.getInstance().unsubscribe(observer);
        }

        /// <summary>
        /// Delegates to the ServiceStopper supplied at construction.
        /// </summary>
        public void stopService() {
            stop.stopService();
        }

    }

    /// <summary>
    /// Each broadcast holds the list's lock for its whole loop, so add and remove calls from other
    /// threads wait until every member has been called.
    /// </summary>
    public class SynchronizationObserverList : SynchronizationObserver {

        private List<SynchronizationObserver> observers;

        public SynchronizationObserverList() {
            observers = new List<SynchronizationObserver>();
        }

        public void add(SynchronizationObserver observer) {
            lock (this) {
                observers.Add(observer);
            }
        }

        public void remove(SynchronizationObserver observer) {
            lock (this) {
                observers.Remove(observer);
            }
        }

        public void changeStatus(string status) {
            lock (this) {
                foreach (SynchronizationObserver obs in observers) {
                    obs.changeStatus(status);
                }
            }
        }

        public void setLastError(string error) {
            lock (this) {
                foreach (SynchronizationObserver obs in observers) {
                    obs.setLastError(error);
                }
            }
        }

        public void start() {
            lock (this) {
                foreach (SynchronizationObserver obs in observers) {
                    obs.start();
                }
            }
        }

        public void setDirectoryCount(int count) {
            lock (this) {
                foreach (SynchronizationObserver obs in observers) {
                    obs.setDirectoryCount(count);
                }
            }
        }

        public void processingDirectory(string name) {
            lock (this) {
                foreach (SynchronizationObserver obs in observers) {
                    obs.processingDirectory(name);
                }
            }
        }

        public void copyingFile(string name, string reason) {
            lock (this) {
                foreach (SynchronizationObserver obs in observers) {
                    obs.copyingFile(name, reason);
                }
            }
        }

        public void removingFile(string file) {
            lock (this) {
                foreach (SynchronizationObserver obs in observers) {
                    obs.removingFile(file);
                }
            }
        }

        public void removingDirectory(string directory) {
            lock (this) {
                foreach (SynchronizationObserver obs in observers) {
                    obs.removingDirectory(directory);
                }
            }
        }

        public void complete() {
            lock (this) {
                foreach (SynchronizationObserver obs in observers) {
                    obs.complete();
                }
            }
        }

        /// <summary>
        /// The lock is taken when enumeration starts and held across each yield until the
        /// enumeration ends or is disposed. While a caller still holds the enumerator, add, remove
        /// and every broadcast from other threads are blocked.
        /// </summary>
        public IEnumerable iterate() {
            lock (this) {
                foreach (SynchronizationObserver obs in observers) {
                    yield return obs;
                }
            }
        }

    }

}
