/*
 * Checks the remote observer channel in CORBA: a late subscriber first receives a replay of the
 * state already sent to an observer list, then the live events, and nothing after unsubscribing,
 * while update notifications and the stop request reach the service object given to the server.
 * One recording observer stands in for the remote viewer and another for the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using com.ellerix.rss.activesync;

namespace tests {
    /// <summary>
    /// Writes down each call it gets, one line a call.
    /// </summary>
    public class RecordingObserver : SynchronizationObserver, UpdateNotification, ServiceStopper {
        /// <summary>
        /// Writers go through record, which locks the list, because remote calls can arrive on
        /// other threads.
        /// </summary>
        public List<string> calls = new List<string>();

        private void record(string call) { lock (calls) { calls.Add(call); } }
        public void changeStatus(string status) { record("status " + status); }
        public void start() { record("start"); }
        public void setLastError(string error) { record("error " + error); }
        public void setDirectoryCount(int count) { record("count " + count); }
        public void processingDirectory(string name) { record("directory " + name); }
        public virtual void copyingFile(string name, string reason) { record("copy " + name); }
        public void removingFile(string file) { record("remove " + file); }
        public void removingDirectory(string directory) { record("rmdir " + directory); }
        public virtual void complete() { record("complete"); }
        public void startingUpdate() { record("startingUpdate"); }
        public void finishedUpdate() { record("finishedUpdate"); }
        public void stopService() { record("stopService"); }

        /// <summary>
        /// The calls once there are count of them, or what came within three seconds.
        /// </summary>
        public string[] waitFor(int count) {
            // Polls every 100 ms up to 30 times, about three seconds, stopping early once count
            // calls are in; a shortfall then shows as a failed comparison instead of a hang.
            for (int i = 0; i < 30 && calls.Count < count; i++) {
                System.Threading.Thread.Sleep(100);
            }
            lock (calls) {
                return calls.ToArray();
            }
        }
    }

    public class CorbaTests {
        [Fact]
        public void remoteObserversGetTheReplayAndTheEvents() {
            RecordingObserver viewer = new RecordingObserver(), service = new RecordingObserver();
            // Subscribing before initializeServer reports false.
            Assert.False(CORBA.subscribeObserver(viewer, true));

            SynchronizationObserverList list = new SynchronizationObserverList();
            // The service object is passed both as the update notification and as the stopper, so
            // all three calls at the end land in its list.
            CORBA.initializeServer(service, list, service);
            list.changeStatus("Waiting");
            list.start();
            list.setDirectoryCount(3);
            list.processingDirectory("\\a");

            // The replay holds five calls: status, an empty last error, start, directory count and
            // current directory.
            Assert.True(CORBA.subscribeObserver(viewer, true));
            Assert.Equal(new string[] { "status Waiting", "error ", "start", "count 3", "directory \\a" }, viewer.waitFor(5));
            list.copyingFile("x.html", "new");
            list.complete();
            // Seven is the five replayed calls plus the live copy and complete.
            Assert.Equal(7, viewer.waitFor(7).Length);
            CORBA.unsubscribeObserver();
            list.changeStatus("after");
            // Waiting for eight runs the full three seconds, since the after status must not
            // arrive; skipping the five replayed calls leaves the two live ones.
            Assert.Equal(new string[] { "copy x.html", "complete" }, viewer.waitFor(8).Skip(5).ToArray());

            CORBA.getUpdateNotification().startingUpdate();
            CORBA.getUpdateNotification().finishedUpdate();
            CORBA.stopService();
            Assert.Equal(new string[] { "startingUpdate", "finishedUpdate", "stopService" }, service.calls.ToArray());
        }
    }
}
