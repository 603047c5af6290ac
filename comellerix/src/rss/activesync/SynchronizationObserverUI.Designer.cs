namespace com.ellerix.rss.activesync
{
    partial class SynchronizationObserverUI
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SynchronizationObserverUI));
            this.statusGroup = new System.Windows.Forms.GroupBox();
            this.lastError = new System.Windows.Forms.TextBox();
            this.currentStatus = new System.Windows.Forms.TextBox();
            this.lastErrorLabel = new System.Windows.Forms.Label();
            this.currentStatusLabel = new System.Windows.Forms.Label();
            this.currentSyncGroup = new System.Windows.Forms.GroupBox();
            this.currentSyncStatus = new System.Windows.Forms.Label();
            this.syncProgress = new System.Windows.Forms.ProgressBar();
            this.statusGroup.SuspendLayout();
            this.currentSyncGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusGroup
            // 
            this.statusGroup.Controls.Add(this.lastError);
            this.statusGroup.Controls.Add(this.currentStatus);
            this.statusGroup.Controls.Add(this.lastErrorLabel);
            this.statusGroup.Controls.Add(this.currentStatusLabel);
            this.statusGroup.Location = new System.Drawing.Point(6, 7);
            this.statusGroup.Name = "statusGroup";
            this.statusGroup.Size = new System.Drawing.Size(542, 71);
            this.statusGroup.TabIndex = 0;
            this.statusGroup.TabStop = false;
            this.statusGroup.Text = "Status";
            // 
            // lastError
            // 
            this.lastError.Location = new System.Drawing.Point(89, 39);
            this.lastError.Name = "lastError";
            this.lastError.ReadOnly = true;
            this.lastError.Size = new System.Drawing.Size(447, 20);
            this.lastError.TabIndex = 3;
            // 
            // currentStatus
            // 
            this.currentStatus.Location = new System.Drawing.Point(89, 13);
            this.currentStatus.Name = "currentStatus";
            this.currentStatus.ReadOnly = true;
            this.currentStatus.Size = new System.Drawing.Size(447, 20);
            this.currentStatus.TabIndex = 2;
            // 
            // lastErrorLabel
            // 
            this.lastErrorLabel.AutoSize = true;
            this.lastErrorLabel.Location = new System.Drawing.Point(6, 42);
            this.lastErrorLabel.Name = "lastErrorLabel";
            this.lastErrorLabel.Size = new System.Drawing.Size(55, 13);
            this.lastErrorLabel.TabIndex = 1;
            this.lastErrorLabel.Text = "Last Error:";
            // 
            // currentStatusLabel
            // 
            this.currentStatusLabel.AutoSize = true;
            this.currentStatusLabel.Location = new System.Drawing.Point(6, 16);
            this.currentStatusLabel.Name = "currentStatusLabel";
            this.currentStatusLabel.Size = new System.Drawing.Size(77, 13);
            this.currentStatusLabel.TabIndex = 0;
            this.currentStatusLabel.Text = "Current Status:";
            // 
            // currentSyncGroup
            // 
            this.currentSyncGroup.Controls.Add(this.currentSyncStatus);
            this.currentSyncGroup.Controls.Add(this.syncProgress);
            this.currentSyncGroup.Location = new System.Drawing.Point(6, 84);
            this.currentSyncGroup.Name = "currentSyncGroup";
            this.currentSyncGroup.Size = new System.Drawing.Size(542, 62);
            this.currentSyncGroup.TabIndex = 1;
            this.currentSyncGroup.TabStop = false;
            this.currentSyncGroup.Text = "Current Synchronization";
            // 
            // currentSyncStatus
            // 
            this.currentSyncStatus.Location = new System.Drawing.Point(6, 45);
            this.currentSyncStatus.Name = "currentSyncStatus";
            this.currentSyncStatus.Size = new System.Drawing.Size(530, 13);
            this.currentSyncStatus.TabIndex = 1;
            // 
            // syncProgress
            // 
            this.syncProgress.Location = new System.Drawing.Point(6, 19);
            this.syncProgress.Name = "syncProgress";
            this.syncProgress.Size = new System.Drawing.Size(530, 23);
            this.syncProgress.Step = 1;
            this.syncProgress.TabIndex = 0;
            // 
            // SynchronizationObserverUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(557, 154);
            this.Controls.Add(this.currentSyncGroup);
            this.Controls.Add(this.statusGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SynchronizationObserverUI";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "ReallySimpleSnagger ActiveSync Service Observer";
            this.statusGroup.ResumeLayout(false);
            this.statusGroup.PerformLayout();
            this.currentSyncGroup.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox statusGroup;
        private System.Windows.Forms.Label lastErrorLabel;
        private System.Windows.Forms.Label currentStatusLabel;
        private System.Windows.Forms.TextBox lastError;
        private System.Windows.Forms.TextBox currentStatus;
        private System.Windows.Forms.GroupBox currentSyncGroup;
        private System.Windows.Forms.ProgressBar syncProgress;
        private System.Windows.Forms.Label currentSyncStatus;
    }
}
