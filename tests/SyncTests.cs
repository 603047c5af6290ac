/*
 * Runs the ActiveSync sink against a temporary directory named as the device root and checks what
 * it copies, removes and leaves alone. An observer records the sink's callbacks, stops the first
 * sync by announcing an update at the first copy, and signals each completion so the test thread
 * can wait on the sync thread. A last test checks how the service executable handles a bad option.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;
using com.ellerix.rss;
using com.ellerix.rss.activesync;

namespace tests {
    public class SyncTests {
        /// <summary>
        /// Starts an update at the first file copied, as another process would, and tells when a
        /// sync has completed.
        /// </summary>
        class UpdatingObserver : RecordingObserver {
            public SinkNotification sink;
            public bool updateOnCopy = true;
            /// <summary>
            /// Auto-reset, so each completion releases one waiting WaitOne in the test.
            /// </summary>
            public AutoResetEvent done = new AutoResetEvent(false);

            public override void copyingFile(string name, string reason) {
                base.copyingFile(name, reason);
                if (updateOnCopy) {
                    // Cleared before the update starts so only the first copy triggers one and the
                    // resumed sync copies freely.
                    updateOnCopy = false;
                    sink.startingUpdate();
                }
            }

            public override void complete() {
                base.complete();
                done.Set();
            }
        }

        /// <summary>
        /// Creates parent folders and sets the modification time, so a test controls which side's
        /// copy looks newer.
        /// </summary>
        private static void write(string path, string text, DateTime time) {
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            System.IO.File.SetLastWriteTime(path, time);
        }

        [Fact]
        public void copiesTheWorkingDirectoryToTheDeviceAndStopsForAnUpdate() {
            string working = Setup.initialize(), device = Setup.temporaryDirectory();
            Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", device);
            RSSConfig.setHandheldDirectory("\\Handheld");
            DateTime now = DateTime.Now;
            write(Path.Combine(working, "Sites.xml"), "<sites/>", now);
            write(Path.Combine(working, "sync", "new.html"), "new", now);
            write(Path.Combine(working, "sync", "newer.html"), "newer", now);
            // This copy is an hour older than the working copy and must be overwritten; gone.html
            // and the stale folder exist only on the device and must be removed.
            write(Path.Combine(device, "Handheld", "sync", "newer.html"), "older", now.AddHours(-1));
            write(Path.Combine(device, "Handheld", "sync", "gone.html"), "gone", now);
            write(Path.Combine(device, "Handheld", "stale", "x.txt"), "stale", now);

            UpdatingObserver observer = new UpdatingObserver();
            SinkNotification sink = new SinkNotification(observer);
            // The sink and observer refer to each other; this link is set before the sync starts
            // so copyingFile can reach the sink.
            observer.sink = sink;
            sink.startThread();
            sink.start();
            try {
                Assert.True(observer.done.WaitOne(20000));
                // The first run ends with this error because the update announced at the first
                // copy stopped it.
                Assert.Contains("error Synchronization has been stopped: Stop requested from external client.", observer.calls);

                // Finishing the update lets the sync run again; after it completes the device must
                // match the working sync folder, without Sites.xml.
                sink.finishedUpdate();
                Assert.True(observer.done.WaitOne(20000));
                Assert.Equal("new", System.IO.File.ReadAllText(Path.Combine(device, "Handheld", "sync", "new.html")));
                Assert.Equal("newer", System.IO.File.ReadAllText(Path.Combine(device, "Handheld", "sync", "newer.html")));
                Assert.False(System.IO.File.Exists(Path.Combine(device, "Handheld", "sync", "gone.html")));
                Assert.False(System.IO.Directory.Exists(Path.Combine(device, "Handheld", "stale")));
                Assert.False(System.IO.File.Exists(Path.Combine(device, "Handheld", "Sites.xml")));

                // The list is cleared under its lock because the sink's thread may still be
                // reporting into it.
                lock (observer.calls) {
                    observer.calls.Clear();
                }
                // A second sync with nothing changed must copy, remove and report nothing.
                sink.syncDevice();
                Assert.True(observer.done.WaitOne(20000));
                Assert.DoesNotContain(observer.calls, call => call.StartsWith("copy") || call.StartsWith("remove") || call.StartsWith("error"));
            } finally {
                // Stopping the sink and clearing the variable run even when an assertion fails, so
                // no thread or device root leaks into other tests.
                sink.stop();
                Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", null);
            }
        }

        [Fact]
        public void syncServiceRefusesAnUnknownOption() {
            int exitCode;
            string output = Setup.runProgram("RSSSyncService.exe", "-bogus", out exitCode);

            // The exit code must be 1 and the message must name the rejected option.
            Assert.Equal(1, exitCode);
            Assert.Contains("Unknown option: -bogus", output);
        }
    }
}
