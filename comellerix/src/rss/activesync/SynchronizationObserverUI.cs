/*
 * A Windows Forms window that implements SynchronizationObserver and displays the progress of a
 * synchronization. Each callback checks whether it is running off the thread that owns the
 * controls. If so, it re-invokes itself through Invoke, which blocks the caller until the same
 * method runs on the UI thread and updates the text boxes, label or progress bar. The progress bar
 * expects start, then setDirectoryCount, then one processingDirectory per directory. When corba is
 * set, the form subscribes itself on load and unsubscribes when it actually closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace com.ellerix.rss.activesync
{
    public partial class SynchronizationObserverUI : Form, SynchronizationObserver
    {
        private bool corba;
        private bool canClose;

        /// <summary>
        /// One delegate per callback signature, so that each method can pass itself and its own
        /// arguments to Invoke.
        /// </summary>
        private delegate void changeStatusCallback(string status);
        private delegate void setLastErrorCallback(string error);
        private delegate void setDirectoryCountCallback(int count);
        private delegate void processingDirectoryCallback(string name);
        private delegate void copyingFileCallback(string name, string reason);
        private delegate void removingFileCallback(string file);
        private delegate void removingDirectoryCallback(string directory);
        private delegate void completeCallback();
        private delegate void startCallback();

        /// <summary>
        /// Both flags are fixed for the life of the form, but for a failed subscription, which lets
        /// it close; they are only read in OnLoad and OnClosing.
        /// </summary>
        public SynchronizationObserverUI(bool corba, bool canClose)
        {
            InitializeComponent();

            this.corba = corba;
            this.canClose = canClose;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (corba)
            {
                // A false result means no subscription was made, so the form closes at once, even
                // one that otherwise only hides, instead of showing stale fields.
                bool subscribed = com.ellerix.rss.activesync.CORBA.subscribeObserver(this, true);

                if (!subscribed)
                {
                    // Shown only when the subscription attempt reports failure.
                    MessageBox.Show("Unable to connect to the service; it may not be running at this time.",
                        "Unable to connect.", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    canClose = true;
                    Close();
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (canClose)
            {
                // A real close: the subscription is released only on this path, not when the
                // window is merely hidden.
                base.OnClosing(e);

                if (corba)
                {
                    com.ellerix.rss.activesync.CORBA.unsubscribeObserver();
                }
            }
            else
            {
                // Cancelling before calling the base method means Closing handlers see the close
                // as already cancelled. The window is then hidden and stays alive for later
                // callbacks and reshowing.
                e.Cancel = true;

                base.OnClosing(e);

                Visible = false;
            }
        }

        public void changeStatus(string status)
        {
            // InvokeRequired is true when the caller is not on the UI thread. Invoke then runs
            // this method again there, and the second pass takes the else branch.
            if (currentStatus.InvokeRequired)
            {
                changeStatusCallback callback = new changeStatusCallback(changeStatus);

                Invoke(callback, new object[] { status });
            }
            else
            {
                currentStatus.Text = status;
            }
        }

        public void setLastError(string error)
        {
            if (lastError.InvokeRequired)
            {
                setLastErrorCallback callback = new setLastErrorCallback(setLastError);

                Invoke(callback, new object[] { error });
            }
            else
            {
                lastError.Text = error;
                // The error is also written to the current-synchronization line, replacing the
                // last progress message.
                currentSyncStatus.Text = error;
            }
        }

        public void start()
        {
            if (syncProgress.InvokeRequired)
            {
                startCallback callback = new startCallback(start);

                Invoke(callback, new object[] { });
            }
            else
            {
                lastError.Text = "";

                // Maximum stays 0 until setDirectoryCount runs, so getCompletedPercentage reports
                // 0 in between.
                syncProgress.Minimum = 0;
                syncProgress.Maximum = 0;
                syncProgress.Value = 0;
                currentSyncStatus.Text = "Synchronizing...";
            }
        }

        public void setDirectoryCount(int count)
        {
            if (syncProgress.InvokeRequired)
            {
                setDirectoryCountCallback callback = new setDirectoryCountCallback(setDirectoryCount);

                Invoke(callback, new object[] { count });
            }
            else
            {
                syncProgress.Minimum = 0;
                syncProgress.Maximum = count;
                syncProgress.Value = 0;
            }
        }

        public void processingDirectory(string name)
        {
            if (syncProgress.InvokeRequired)
            {
                processingDirectoryCallback callback = new processingDirectoryCallback(processingDirectory);

                Invoke(callback, new object[] { name });
            }
            else
            {
                // Each directory advances the bar by Step, which the designer sets to 1. With a
                // count of 4, the fourth call fills it.
                syncProgress.PerformStep();
                currentSyncStatus.Text = "Processing " + name;
            }
        }

        public void copyingFile(string name, string reason)
        {
            if (syncProgress.InvokeRequired)
            {
                copyingFileCallback callback = new copyingFileCallback(copyingFile);

                Invoke(callback, new object[] { name, reason });
            }
            else
            {
                currentSyncStatus.Text = "Copying " + name + " because " + reason;
            }
        }

        public void removingFile(string file)
        {
            if (syncProgress.InvokeRequired)
            {
                removingFileCallback callback = new removingFileCallback(removingFile);

                Invoke(callback, new object[] { file });
            }
            else
            {
                currentSyncStatus.Text = "Removing file " + file;
            }
        }

        public void removingDirectory(string directory)
        {
            if (syncProgress.InvokeRequired)
            {
                removingDirectoryCallback callback = new removingDirectoryCallback(removingDirectory);

                Invoke(callback, new object[] { directory });
            }
            else
            {
                currentSyncStatus.Text = "Removing directory " + directory;
            }
        }


        public void complete()
        {
            if (syncProgress.InvokeRequired)
            {
                completeCallback callback = new completeCallback(complete);

                Invoke(callback, new object[] { });
            }
            else
            {
                currentSyncStatus.Text = "Complete.";
            }
        }

        public int getCompletedPercentage()
        {
            // Guards against dividing by zero before any directory count is known.
            if (this.syncProgress.Maximum == 0)
            {
                return 0;
            }

            double percentage = (this.syncProgress.Value * 1.0) / (this.syncProgress.Maximum * 1.0) * 100.0;
            // The cast truncates. For example, Value 1 of Maximum 3 gives 33.33, which becomes 33,
            // and 3 of 4 gives 75.
            return (int)percentage;
        }
    }
}
