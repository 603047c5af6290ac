/*
 * Shows a two-bar progress window for a feed update. The upper bar counts sites and the lower bar
 * counts items within the current site, each with a status label. The UpdateProgress methods may
 * be called from a worker thread; each one checks InvokeRequired and re-enters itself on the UI
 * thread through a blocking Invoke. The expected order is initialize, then for each site starting,
 * setItemCount, starting and completed per item and completed for the site, then deinitialize.
 * Closing is cancelled until deinitialize runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using log4net;

using com.ellerix.engine;
using com.ellerix.feeds;

namespace com.ellerix.rss
{
	public class VisualProgress : System.Windows.Forms.Form, UpdateProgress
	{
		private System.Windows.Forms.ProgressBar totalProgress;
		private System.Windows.Forms.ProgressBar siteProgress;
		private System.Windows.Forms.Label totalStatus;
		private System.Windows.Forms.Label siteStatus;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set only by deinitialize; while false, close requests are cancelled.
		/// </summary>
		private bool finished = false;

		public VisualProgress()
		{
			InitializeComponent();
		}

		protected void cancelClosure(object sender, CancelEventArgs e) {
			e.Cancel = !finished;
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			// Hooks the close guard, then runs the layout once so the controls are placed before
			// first display.
			this.Closing += new CancelEventHandler(cancelClosure);
			this.OnResize(e);
		}

		/// <summary>
		/// Stacks the four controls down the left edge 20 pixels apart, at the form width less 30.
		/// For bar and label heights of 23 and 26 the tops are 10, 53, 99 and 142.
		/// </summary>
		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			totalProgress.Left = 10;
			totalProgress.Top = 10;
			totalProgress.Width = this.Width - 30;
			totalStatus.Left = 10;
			totalStatus.Top = totalProgress.Top + totalProgress.Height + 20;
			totalStatus.Width = totalProgress.Width;
			siteProgress.Left = 10;
			siteProgress.Top = totalStatus.Top + totalStatus.Height + 20;
			siteProgress.Width = totalProgress.Width;
			siteStatus.Left = 10;
			siteStatus.Top = siteProgress.Top + siteProgress.Height + 20;
			siteStatus.Width = totalProgress.Width;
			// The height is reset to 210 on every resize, so only the width can change.
			this.Height = 210;
		}

		delegate void initializeCallback(Sites site);
		public void initialize (Sites sites) 
		{
			// Invoke runs this same method again on the UI thread and blocks until it finishes;
			// the else branch does the actual update.
			if (this.totalStatus.InvokeRequired ) {
				initializeCallback i = new initializeCallback(this.initialize);
				this.Invoke(i, new object[] { sites });
			} else {
				this.totalStatus.Text = "Initializing...";
				this.totalProgress.Minimum = 0;
				// One step per site; completed(Site) advances it.
				this.totalProgress.Maximum = sites.getSites().Count;
				this.totalProgress.Step = 1;
				this.siteProgress.Step = 1;
			}
		}

		delegate void startingCallback(Site site);
		public void starting (Site site) 
		{
			if (this.totalStatus.InvokeRequired ) {
				startingCallback i = new startingCallback(this.starting);
				this.Invoke(i, new object[] { site });
			} else {
				this.totalStatus.Text = "Processing " + site.getURL();
			}
		}

		delegate void setItemCountCallback(Site site, int items);
		public void setItemCount (Site site, int items) 
		{
			if (this.siteProgress.InvokeRequired ) {
				setItemCountCallback i = new setItemCountCallback(this.setItemCount);
				this.Invoke(i, new object[] { site, items });
			} else {
				// Each site restarts the item bar at 0 with its own item count; completed(Site,
				// Item) steps it.
				this.siteProgress.Minimum = 0;
				this.siteProgress.Maximum = items;
				this.siteProgress.Value = 0;
			}
		}

		delegate void startingItemCallback(Site site, Item item);
		public void starting (Site site, Item item) 
		{
			if (this.siteProgress.InvokeRequired) {
				startingItemCallback i = new startingItemCallback(this.starting);
				this.Invoke(i, new object[] { site, item });
			} else {
				// Shows the item's description if non-empty, else its URL.
				if (item.getDescription().Length > 0) {
					this.siteStatus.Text = "Processing " + item.getDescription();
				} else {
					this.siteStatus.Text = "Processing " + item.getURL(); 
				}
			}
		}

		delegate void completedItemCallback(Site site, Item item);
		public void completed (Site site, Item item) 
		{
			if (this.siteProgress.InvokeRequired) {
				completedItemCallback i = new completedItemCallback(this.completed);
				this.Invoke(i, new object[] { site, item });
			} else {
				this.siteProgress.PerformStep();
				if (item.getDescription().Length > 0) {
					this.siteStatus.Text = "Completed " + item.getDescription();
				} else {
					this.siteStatus.Text = "Completed " + item.getURL(); 
				}
			}
		}

		delegate void completedCallback(Site site);
		public void completed (Site site) 
		{
			if (this.siteProgress.InvokeRequired) {
				completedCallback i = new completedCallback(this.completed);
				this.Invoke(i, new object[] { site });
			} else {
				this.totalProgress.PerformStep();
				this.totalStatus.Text = "Completed " + site.getURL();
			}
		}

		delegate void deinitializeCallback();
		public void deinitialize () 
		{
			if (this.siteProgress.InvokeRequired) {
				deinitializeCallback i = new deinitializeCallback(this.deinitialize);
				this.Invoke(i, new object[] { });
			} else {
				// Must be set before Close so the Closing handler lets the window close.
				finished = true;
				this.Close();
			}
		}

		// Clean up any resources being used
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null ) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);	
		}

		/// <summary>
		/// This method is required for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualProgress));
			this.totalProgress = new System.Windows.Forms.ProgressBar();
			this.siteProgress = new System.Windows.Forms.ProgressBar();
			this.totalStatus = new System.Windows.Forms.Label();
			this.siteStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// totalProgress
			// 
			this.totalProgress.Location = new System.Drawing.Point(48, 56);
			this.totalProgress.Name = "totalProgress";
			this.totalProgress.Size = new System.Drawing.Size(100, 23);
			this.totalProgress.TabIndex = 0;
			// 
			// siteProgress
			// 
			this.siteProgress.Location = new System.Drawing.Point(64, 168);
			this.siteProgress.Name = "siteProgress";
			this.siteProgress.Size = new System.Drawing.Size(100, 23);
			this.siteProgress.TabIndex = 1;
			// 
			// totalStatus
			// 
			this.totalStatus.Location = new System.Drawing.Point(64, 8);
			this.totalStatus.Name = "totalStatus";
			this.totalStatus.Size = new System.Drawing.Size(100, 26);
			this.totalStatus.TabIndex = 2;
			this.totalStatus.Text = "Initializing";
			// 
			// siteStatus
			// 
			this.siteStatus.Location = new System.Drawing.Point(72, 104);
			this.siteStatus.Name = "siteStatus";
			this.siteStatus.Size = new System.Drawing.Size(100, 26);
			this.siteStatus.TabIndex = 3;
			// 
			// VisualProgress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Controls.Add(this.siteStatus);
			this.Controls.Add(this.totalStatus);
			this.Controls.Add(this.siteProgress);
			this.Controls.Add(this.totalProgress);
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "VisualProgress";
			this.Text = "Update Progress";
			this.ResumeLayout(false);

		}
	}
}
