/*
 * Connects the device syncer to the rest of the program and picks the run mode. SinkNotification
 * owns a RAPISyncer and decides when to request a sync. Requests come from ActiveSync connect and
 * disconnect events, from the UpdateNotification calls that bracket an external update, and from
 * explicit calls. RSSSync builds the sink, hands it and the observers to CORBA.initializeServer,
 * and starts the syncer thread. In run it then holds the process open until stopService releases
 * its semaphore. Main picks tray mode when there are no arguments, or daemon or service mode from
 * the first argument.
 */
using System;
using OpenNETCF.Desktop.Communication;
using com.ellerix.engine;
using System.ServiceProcess;
using System.Threading;
using com.ellerix.rss;
using System.Windows.Forms;

namespace com.ellerix.rss.activesync
{
    /// <summary>
    /// SinkNotification used to sync the handheld.
    /// </summary>
    public class SinkNotification : UpdateNotification
    {
        /// <summary>
        /// One hour in milliseconds: 60 × 60 × 1000 = 3,600,000.
        /// </summary>
        private const int UpdateTimeout = 3600000;

        private RAPISyncer sync;
        private bool serviceActive;
        private bool deviceActive;
        /// <summary>
        /// Milliseconds from Utils.currentTimeMillis when an external update began, or 0 when none
        /// is in progress.
        /// </summary>
        private long startTime;

        public SinkNotification(SynchronizationObserver observer)
        {
            this.sync = new RAPISyncer(observer);
            ActiveSync activeSync = sync.getRAPI().ActiveSync;
            activeSync.Active += new ActiveHandler(activeSync_Active);
            activeSync.Disconnect += new DisconnectHandler(activeSync_Disconnect);
            // A device already connected at startup gets a sync request at once. The worker thread
            // is not running yet, but the semaphore keeps the count, so run begins that sync as
            // soon as RSSSync starts the thread.
            if (this.sync.getRAPI().DevicePresent)
            {
                syncDevice();
                this.deviceActive = true;
            }
        }

        public bool isDevicePresent()
        {
            lock (this)
            {
                return this.deviceActive;
            }
        }

        private void activeSync_Active()
        {
            SinkNotification.log.Info("Device communication is active.");
            lock (this)
            {
                this.deviceActive = true;
                // A connect event starts a sync only after start has enabled the service, and not
                // while an external update is under way unless it began more than an hour ago.
                // Example: if an update began 10 minutes ago, no sync starts now and
                // finishedUpdate requests one later; if it began 61 minutes ago, the sync starts
                // now.
                if (this.serviceActive)
                {
                    if ((this.startTime == 0) || (Utils.currentTimeMillis() - this.startTime > UpdateTimeout))
                    {
                        syncDevice();
                    }
                }
            }
        }

        public void syncDevice()
        {
            lock (this)
            {
                this.sync.start();
            }
        }

        private void activeSync_Disconnect()
        {
            SinkNotification.log.Info("Device has been disconnected.");
            lock (this)
            {
                this.deviceActive = false;
                // The running sync stops at its next checkForStop; deviceActive being false also
                // keeps finishedUpdate from requesting another.
                this.sync.stop("Device communication is inactive");
            }
        }

        public void start()
        {
            lock (this)
            {
                this.serviceActive = true;
            }
            SinkNotification.log.Info("Service started.");
        }

        public void stop()
        {
            lock (this)
            {
                this.serviceActive = false;
                this.sync.stopThread();
            }
            SinkNotification.log.Info("Service stopped.");
        }

        public void startThread()
        {
            this.sync.startThread();
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region UpdateNotification Members

        public void startingUpdate()
        {
            lock (this)
            {
                SinkNotification.log.Info("Stopping any active requests.");
                // Recording the time blocks connect-triggered syncs until finishedUpdate clears it
                // or an hour passes, and the stop cuts short a sync already running.
                this.startTime = Utils.currentTimeMillis();
                this.sync.stop("Stop requested from external client.");
            }
        }

        public void finishedUpdate()
        {
            lock (this)
            {
                this.startTime = 0;
                if (this.deviceActive && this.serviceActive)
                {
                    SinkNotification.log.Info("Requesting synchronization...");
                    this.sync.start();
                }
                else
                {
                    SinkNotification.log.Info("Not request synchronization because: "
                        + (!this.deviceActive ? "device not active, " : "")
                        + (!this.serviceActive ? "service not active, " : ""));
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// RSSSync runs all of the logic for handling a provider synchronization for RSS.
    /// The provider for ActiveSync is varied by the way that the sync is achieved
    /// and hte connection that is used.  This class is as generic as possible
    /// so that future sync providers can be imlpemented without modifiying RSSSync.
    /// </summary>
    class RSSSync : ServiceStopper
    {
        private SinkNotification sink;
        /// <summary>
        /// Initial count 0, maximum 1: run blocks until the first stopService, and a second release
        /// throws the exception that stopService logs.
        /// </summary>
        private Semaphore sinkStop = new Semaphore(0, 1, "Synchronization Stopper");

        private static void Main(string[] args)
        {
            try
            {
                if (args.Length >= 1)
                {
                    log4net.Config.BasicConfigurator.Configure();

                    // A leading slash is rewritten to a dash and the option is lowercased, so
                    // /Daemon and -DAEMON both match -daemon.
                    if (args[0][0] == '/')
                    {
                        args[0] = "-" + args[0].Substring(1);
                    }

                    args[0] = args[0].ToLower();

                    // -daemon syncs without the tray until CORBA.stopService stops it; -service
                    // runs the service, which starts this program again with -daemon.
                    if (args[0].Equals("-daemon"))
                    {
                        RSSConfig.initialize("RSSSyncService");
                        SynchronizationObserverList list = new SynchronizationObserverList();
                        list.add(new LoggingSynchronizationObserver());
                        new RSSSync(list).run();
                    }
                    else if (args[0].Equals("-service"))
                    {
                        // This branch does not call RSSConfig.initialize; the service starts a
                        // separate -daemon process, and that branch does.
                        ServiceBase.Run(new RSSActiveSyncService());
                    }
                    else
                    {
                        log.Error("Unknown option: " + args[0]);
                        System.Environment.Exit(1);
                    }
                }
                else
                {
                    RSSConfig.initialize("RSSSyncService");
                    Notify notify = new Notify();
                    System.Windows.Forms.Application.Run();
                }
            }
            catch (Exception e)
            {
                // Startup failures, such as the syncer rejecting an unconfigured handheld
                // directory, are shown to the user and end the process with code 1.
                log.Fatal("Uncaught exception: " + e.Message, e);
                MessageBox.Show("Error starting ReallySimpleSnagger ActiveSync Service\n\n" + e.Message,
                    "Error starting...", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Environment.Exit(1);
            }
        }

        public RSSSync(SynchronizationObserverList observers)
        {
            // The sink must exist before CORBA.initializeServer receives it; a sync requested in
            // the sink's constructor waits on the semaphore until startThread runs.
            this.sink = new SinkNotification(observers);
            CORBA.initializeServer(this.sink, observers, this);
            this.sink.startThread();
        }

        public void run()
        {
            sink.start();

            log.Info("Sync Thread is running.");
            this.sinkStop.WaitOne();
            log.Info("Sync Thread is stopping...");
            sink.stop();
            log.Info("Sync Thread is stopped.");

            // Exit ends the whole process, so in tray mode a stop also closes the tray icon.
            Environment.Exit(0);
        }

        public void stopService()
        {
            try
            {
                this.sinkStop.Release();
            }
            catch (SemaphoreFullException sfe)
            {
                log.Warn("Attempting to stop service, but semaphore has already been signaled.", sfe);
            }
        }

        public void syncDevice()
        {
            this.sink.syncDevice();
        }

        public bool isDevicePresent()
        {
            return this.sink.isDevicePresent();
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
