/*
 * Runs the tray mode: a notification-area icon whose menu opens the main application, shows the
 * status window, requests a sync or quits. The constructor puts the status window, a logger and
 * this object in one observer list, gives that list to RSSSync, and runs RSSSync.run on its own
 * thread. Sync progress comes back through the observer methods below. They set the tooltip and
 * balloons and keep the hadError and currentProcessing flags that complete and the Sync Now item
 * depend on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using com.ellerix.rss;

namespace com.ellerix.rss.activesync
{
    class Notify : SynchronizationObserver
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Notify));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyContextMenu = new System.Windows.Forms.ContextMenu();
            this.showRSSMenuItem = new System.Windows.Forms.MenuItem();
            this.showStatusMenuItem = new System.Windows.Forms.MenuItem();
            this.syncNowMenuItem = new System.Windows.Forms.MenuItem();
            this.closeMenuItem = new System.Windows.Forms.MenuItem();
            this.notifyIcon.BalloonTipText = "ReallySimpleSnagger ActiveSync Service";
            this.notifyIcon.BalloonTipTitle = "ReallySimpleSnagger ActiveSync Service";
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "ReallySimpleSnagger ActiveSync Service";
            this.notifyIcon.Visible = true;

            this.notifyContextMenu.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {this.showRSSMenuItem, this.showStatusMenuItem, this.syncNowMenuItem, this.closeMenuItem});

            this.showRSSMenuItem.DefaultItem = true;
            this.showRSSMenuItem.Index = 0;
            this.showRSSMenuItem.Text = "Show &ReallySimpleSnagger";
            this.showRSSMenuItem.Click += new System.EventHandler(this.showRSSMenuItem_Click);

            this.showStatusMenuItem.Index = 1;
            this.showStatusMenuItem.Text = "Show Sync &Status";
            this.showStatusMenuItem.Click += new System.EventHandler(this.showStatusMenuItem_Click);

            this.syncNowMenuItem.Index = 2;
            this.syncNowMenuItem.Text = "Synchronize &Now";
            this.syncNowMenuItem.Click += new System.EventHandler(this.syncNowMenuItem_Click);

            this.closeMenuItem.Index = 3;
            this.closeMenuItem.Text = "&Close";
            this.closeMenuItem.Click += new System.EventHandler(this.closeMenuItem_Click);
        }
        /// <summary>
        /// Stays empty until the first sync that finishes without an error, so the tooltip shows
        /// only the name until then; a later failed sync keeps the time of the previous successful
        /// one.
        /// </summary>
        private String lastSync = "";

        #region SynchronizationObserver Members
        public Notify()
        {
            this.InitializeComponent();
            this.notifyIcon.ContextMenu = this.notifyContextMenu;

            SynchronizationObserverList list = new SynchronizationObserverList();
            this.syncObserver = new SynchronizationObserverUI(false, false);

            list.add(this.syncObserver);
            list.add(new LoggingSynchronizationObserver());
            list.add(this);

            // Building RSSSync creates the device syncer and its worker thread; an unconfigured
            // handheld directory makes the syncer throw here, which reaches the error message box
            // in Main.
            sync = new RSSSync(list);
            // RSSSync.run blocks until stopService releases its semaphore and then exits the
            // process, so it gets its own thread and leaves this one free for Application.Run.
            syncThread = new System.Threading.Thread(
                new System.Threading.ThreadStart(this.syncRunner));
            syncThread.Start();

            notifyIcon.DoubleClick += new EventHandler(this.notifyIcon_DoubleClick);
            this.notifyContextMenu.Popup += new EventHandler(this.notifyContextMenu_Popup);
        }

        private void notifyContextMenu_Popup(object sender, EventArgs e)
        {
            // Sync Now is enabled only when no sync is running and the sink reports a connected
            // device; the device check is skipped while a sync runs.
            bool enabled = !this.currentProcessing;
            if (enabled)
            {
                enabled = this.sync.isDevicePresent();
            }
            this.syncNowMenuItem.Enabled = enabled;
        }


        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            this.showRSSMenuItem_Click(sender, e);
        }

        private void syncRunner()
        {
            try
            {
                this.sync.run();
            }
            catch (Exception e)
            {
                // A failure in run is shown to the user and then ends the whole process with exit
                // code 1.
                System.Windows.Forms.MessageBox.Show("Error: "+e.Message, "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Environment.Exit(1);
            }
        }

        /// <summary>
        /// Takes the icon out of the tray, releases the stop semaphore so the sync thread can shut
        /// down the sink, then exits without waiting for it.
        /// </summary>
        private void closeMenuItem_Click(object sender, EventArgs e)
        {
            this.notifyIcon.Dispose();
            this.sync.stopService();
            System.Environment.Exit(0);
        }
        private void showStatusMenuItem_Click(object sender, EventArgs e)
        {
            this.syncObserver.Show();
        }

        private void showRSSMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = System.IO.Path.Combine(Application.StartupPath, "ReallySimpleSnagger.exe");
                process.StartInfo.Arguments = "";
                process.Start();            
            }
            catch (Exception ex)
            {
                log.Error("Unable to launch RSS: " + ex.Message, ex);
            }
        }

        #endregion

        #region SynchronizationObserver Members
        public void changeStatus(string status)
        {
        }

        public void setLastError(string error)
        {
            // Makes complete skip the success balloon. This can arrive without a preceding start,
            // as when the device cannot be connected, and the flag then stays set until the next
            // start.
            this.hadError = true;
            notifyIcon.ShowBalloonTip(Notify.NotifyTimeout, "ReallySimpleSnagger.", "The following error occurred during synchronization: " + error, ToolTipIcon.Error);
        }

        public void setDirectoryCount(int count)
        {
        }

        public void processingDirectory(string name)
        {
            notifyIcon.Text = "ReallySimpleSnagger\nCurrent Synchronizing... " + syncObserver.getCompletedPercentage() + "%";
        }

        public void copyingFile(string name, string reason)
        {
        }

        public void removingFile(string file)
        {
        }

        public void removingDirectory(string directory)
        {
        }
        #endregion


        #region SynchronizationObserver Members

        public void start()
        {
            // Clears the previous run's error flag; setting currentProcessing greys out Sync Now
            // on the next menu popup.
            this.hadError = false;
            currentProcessing = true;
            notifyIcon.Text = "ReallySimpleSnagger\nCurrent Synchronizing... 0%";
            notifyIcon.ShowBalloonTip(Notify.NotifyTimeout, "ReallySimpleSnagger.", "Device is synchonizing... Please Wait.", ToolTipIcon.Info);
        }

        public void complete()
        {
            // complete follows every attempt, failed or not, so the tooltip and currentProcessing
            // are reset either way; only the balloon and the timestamp need a run without errors.
            if (!this.hadError)
            {
                lastSync = "\nLast Sync: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
                notifyIcon.ShowBalloonTip(Notify.NotifyTimeout, "ReallySimpleSnagger.", "Device is synchronized.", ToolTipIcon.Info);
            }
            notifyIcon.Text = "ReallySimpleSnagger" + lastSync;
            currentProcessing = false;
        }
        #endregion

        private void syncNowMenuItem_Click(object sender, EventArgs e)
        {
            // Only signals the syncer's worker thread, so the click returns at once.
            this.sync.syncDevice();
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IContainer components;

        private NotifyIcon notifyIcon;

        private ContextMenu notifyContextMenu;

        private MenuItem showStatusMenuItem;

        private MenuItem showRSSMenuItem;

        private MenuItem closeMenuItem;

        private MenuItem syncNowMenuItem;

        private RSSSync sync;
        private const int NotifyTimeout = 5;
        private System.Threading.Thread syncThread;
        private SynchronizationObserverUI syncObserver;
        private bool hadError;
        private bool currentProcessing;

    }
}
