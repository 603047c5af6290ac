using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

namespace com.ellerix.rss.activesync
{
	/// <summary>
	/// Windows service wrapper. Rather than hosting the sync itself, it relaunches this same
	/// executable with "-daemon" and waits for it to exit.
	/// </summary>
	class RSSActiveSyncService : System.ServiceProcess.ServiceBase
	{
		public RSSActiveSyncService()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region Component Designer generated code
		
		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.ServiceName = "ReallySimpleSnagger ActiveSync Service";
		}

		#endregion
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private IContainer components = null;

        private Thread realService;

        // Clean up any resources being used.
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose (disposing);
        }


		// Set things in motion so your service can do its work.
		protected override void OnStart(string[] args)
		{
            RSSActiveSyncService.log.Info("Starting service");
            try
            {
                // The process is launched on a separate thread because runRealService blocks in
                // WaitForExit, and OnStart must return promptly.
                this.realService = new Thread(new ThreadStart(this.runRealService));
                this.realService.Start();
            }
            catch (Exception ex)
            {
                log.Fatal("Failed to start service: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The child process is this same program in daemon mode; its path is taken from this
        /// assembly, since a service host's command line names the host.
        /// </summary>
        private void runRealService()
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = typeof(RSSActiveSyncService).Assembly.Location;
                process.StartInfo.Arguments = "-daemon";
                process.Start(); 
                process.WaitForExit();
            }
        }

		// Stop this service.
		protected override void OnStop()
		{
            RSSActiveSyncService.log.Info("Stopping service");
            // Asks the daemon to stop, then allows one second before aborting the waiting thread.
            // The abort ends only the wait, not the child process.
            CORBA.stopService();
            Thread.Sleep(1000);
            if (this.realService.IsAlive)
            {
                this.realService.Abort();
            }

            this.ExitCode = 0;
		}		
	}
}
