/*
 * Builds a fixed-size dialog whose rows are stacked top to bottom by addRow, fills every control
 * from RSSConfig in the constructor, and writes them all back in okButton_Click.
 * InitializeComponent must run before any value is loaded, because it adds the logging levels and
 * sets the numeric limits that the loaded values must fit. The ActiveSync box mirrors
 * ActiveSyncInstaller.isInstalled(), and on OK the installer runs only when the box and the
 * installed state differ. When storing fails, the dialog stays open with its edits.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace com.ellerix.rss {
    /// <summary>
    /// Edits the settings that RSSConfig keeps: the directories, the defaults for new sites, the
    /// HTTP timeout, the logging level and whether the ActiveSync service starts at login. OK
    /// stores every value; Cancel stores nothing.
    /// </summary>
    public class Properties : Form {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used only when the working directory changes, to save the site list after the new
        /// directory is set.
        /// </summary>
        private Sites sites;
        private TextBox workingDirectory = new TextBox();
        private TextBox handheldDirectory = new TextBox();
        private Button handheldButton = new Button();
        private TextBox feedBaseDirectory = new TextBox();
        private NumericUpDown maxEntries = new NumericUpDown();
        private CheckBox saveEnclosures = new CheckBox();
        private CheckBox generateRSS = new CheckBox();
        private CheckBox indexDescriptions = new CheckBox();
        private RadioButton descriptionBoth = new RadioButton();
        private RadioButton descriptionNew = new RadioButton();
        private RadioButton descriptionOld = new RadioButton();
        private NumericUpDown httpTimeout = new NumericUpDown();
        private ComboBox loggingLevel = new ComboBox();
        private CheckBox activeSync = new CheckBox();
        private Button okButton = new Button();
        private Button cancelButton = new Button();
        /// <summary>
        /// Y position of the next row. addRow moves it down 28 pixels per row, and the OK and
        /// Cancel buttons and the client height are placed from its final value.
        /// </summary>
        private int top = 12;

        public Properties(Sites sites) {
            this.sites = sites;
            // Must come first: loggingLevel has no items and maxEntries keeps NumericUpDown's
            // default maximum of 100 until this runs, so loading first would select nothing or
            // reject a value such as 500.
            InitializeComponent();

            workingDirectory.Text = RSSConfig.getWorkingDirectory();
            handheldDirectory.Text = RSSConfig.getHandheldDirectory();
            feedBaseDirectory.Text = RSSConfig.getActualFeedBaseDirectory();
            // The Value setter accepts only 0 to 10000 here, the range InitializeComponent gives
            // maxEntries.
            maxEntries.Value = RSSConfig.getMaximumPagesToKeep();
            saveEnclosures.Checked = RSSConfig.getSaveEnclosures();
            generateRSS.Checked = RSSConfig.getGenerateRSS();
            IndexDescriptions desc = RSSConfig.getDescriptionInIndex();
            // As in SiteEditor: with descriptions off, Both stays selected for when they are
            // turned on again.
            indexDescriptions.Checked = desc != IndexDescriptions.NONE;
            descriptionNew.Checked = desc == IndexDescriptions.NEW;
            descriptionOld.Checked = desc == IndexDescriptions.OLD;
            descriptionBoth.Checked = desc == IndexDescriptions.BOTH || desc == IndexDescriptions.NONE;
            // Called directly because CheckedChanged fires only on a change; when the box stays
            // unchecked, nothing else would disable the three choices.
            indexDescriptions_CheckedChanged(null, null);
            // Raised to the control's minimum of 1000, so a smaller stored timeout such as 0 shows
            // as 1000 instead of failing the Value setter.
            httpTimeout.Value = Math.Max(RSSConfig.getHttpTimeout(), 1000);
            // IndexOf gives -1 for a level that is not one of the five items, e.g. "Trace"; Max
            // turns it into 0, which selects "Debug".
            loggingLevel.SelectedIndex = Math.Max(loggingLevel.Items.IndexOf(RSSConfig.getLoggingLevel()), 0);
            using (ActiveSyncInstaller installer = new ActiveSyncInstaller()) {
                activeSync.Checked = installer.isInstalled();
            }
        }

        /// <summary>
        /// Puts a 170-pixel label at x 12, three pixels lower so it lines up with the control's
        /// text, and the control at x 185 with the given width. An empty label still takes a full
        /// row.
        /// </summary>
        private void addRow(string label, Control control, int width) {
            Label text = new Label();

            text.Text = label;
            text.Location = new Point(12, top + 3);
            text.Size = new Size(170, 20);
            control.Location = new Point(185, top);
            control.Width = width;
            Controls.Add(text);
            Controls.Add(control);
            top += 28;
        }

        /// <summary>
        /// The Browse button sits at x 445, just right of the 255-wide handheld box, at top - 29
        /// because addRow has already advanced top. The radio buttons share one FlowLayoutPanel, so
        /// they form one exclusive group. Cancel closes the dialog through its DialogResult. OK has
        /// none, so the dialog stays open until okButton_Click sets the result.
        /// </summary>
        private void InitializeComponent() {
            addRow("Working Directory:", workingDirectory, 340);
            addRow("Handheld Directory:", handheldDirectory, 255);
            handheldButton.Text = "Browse...";
            handheldButton.Location = new Point(445, top - 29);
            handheldButton.Click += new EventHandler(handheldButton_Click);
            Controls.Add(handheldButton);
            addRow("Feed Base Directory:", feedBaseDirectory, 340);
            maxEntries.Maximum = 10000;
            addRow("Items To Keep:", maxEntries, 80);
            saveEnclosures.Text = "Save Enclosures?";
            addRow("New Sites:", saveEnclosures, 340);
            generateRSS.Text = "Generate RSS?";
            addRow("", generateRSS, 340);
            indexDescriptions.Text = "Show Feed Descriptions in Index";
            indexDescriptions.CheckedChanged += new EventHandler(indexDescriptions_CheckedChanged);
            addRow("", indexDescriptions, 340);
            descriptionBoth.Text = "Both New and Old";
            descriptionNew.Text = "Only New";
            descriptionOld.Text = "Only Old";
            descriptionBoth.AutoSize = descriptionNew.AutoSize = descriptionOld.AutoSize = true;
            FlowLayoutPanel descriptions = new FlowLayoutPanel();
            descriptions.Height = 24;
            descriptions.Controls.AddRange(new Control[] { descriptionBoth, descriptionNew, descriptionOld });
            addRow("", descriptions, 340);
            httpTimeout.Minimum = 1000;
            httpTimeout.Maximum = 3600000;
            httpTimeout.Increment = 1000;
            addRow("HTTP Timeout (ms):", httpTimeout, 100);
            loggingLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            loggingLevel.Items.AddRange(new object[] { "Debug", "Info", "Warn", "Error", "Fatal" });
            addRow("Logging Level:", loggingLevel, 100);
            activeSync.Text = "Start the ActiveSync service at login";
            addRow("ActiveSync:", activeSync, 340);

            okButton.Text = "OK";
            okButton.Location = new Point(185, top + 8);
            okButton.Click += new EventHandler(okButton_Click);
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(270, top + 8);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(540, top + 45);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Properties";
        }

        /// <summary>
        /// Only enables or disables the choices. The selected choice is kept, so checking the box
        /// again restores it.
        /// </summary>
        private void indexDescriptions_CheckedChanged(object sender, EventArgs e) {
            descriptionNew.Enabled = descriptionBoth.Enabled = descriptionOld.Enabled = indexDescriptions.Checked;
        }

        /// <summary>
        /// Chooses the handheld directory on the device; a missing device is reported, not thrown.
        /// </summary>
        private void handheldButton_Click(object sender, EventArgs e) {
            // If the selector fails or is cancelled, the text box keeps its current value.
            try {
                RAPIFileSelector selector = new RAPIFileSelector(handheldDirectory.Text);

                if (selector.ShowDialog(this) == DialogResult.OK) {
                    handheldDirectory.Text = selector.getDirectory();
                }
            } catch (Exception ex) {
                log.Warn("Unable to choose a device directory: " + ex.Message, ex);
                MessageBox.Show(ex.Message, "Device not available.", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The working directory comes first, so a directory that does not exist stores nothing.
        /// When it changes, the site list is saved in the new directory.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e) {
            try {
                // The comparison is exact text, so a different spelling of the same folder, e.g.
                // with a trailing backslash, counts as a change and the sites are saved again.
                if (!workingDirectory.Text.Equals(RSSConfig.getWorkingDirectory())) {
                    RSSConfig.setWorkingDirectory(workingDirectory.Text);
                    sites.saveSites();
                }
                RSSConfig.setHandheldDirectory(handheldDirectory.Text);
                RSSConfig.setFeedBaseDirectory(feedBaseDirectory.Text);
                RSSConfig.setMaximumPagesToKeep((int)maxEntries.Value);
                RSSConfig.setSaveEnclosures(saveEnclosures.Checked);
                RSSConfig.setGenerateRSS(generateRSS.Checked);
                IndexDescriptions desc = IndexDescriptions.NONE;
                if (indexDescriptions.Checked) {
                    // New is checked first, then Old, otherwise Both. An unchecked box stores NONE
                    // whatever choice is selected, and the next load then shows Both.
                    desc = descriptionNew.Checked ? IndexDescriptions.NEW : descriptionOld.Checked ? IndexDescriptions.OLD : IndexDescriptions.BOTH;
                }
                RSSConfig.setDescriptionInIndex(desc);
                RSSConfig.setHttpTimeout((int)httpTimeout.Value);
                // Never null: the list is DropDownList style and the constructor always selects an
                // index of 0 or more.
                RSSConfig.setLoggingLevel((string)loggingLevel.SelectedItem);
                using (ActiveSyncInstaller installer = new ActiveSyncInstaller()) {
                    // The installer acts only when the wanted state differs, so pressing OK with
                    // the box unchanged neither reinstalls nor uninstalls.
                    if (activeSync.Checked && !installer.isInstalled()) {
                        installer.install();
                    } else if (!activeSync.Checked && installer.isInstalled()) {
                        installer.uninstall();
                    }
                }
            } catch (Exception ex) {
                // Setters already called before the failing step are not undone here. No
                // DialogResult is set, so the user can correct the value and press OK again.
                log.Error("Unable to store the properties: " + ex.Message, ex);
                MessageBox.Show("Unable to store the properties: " + ex.Message, "Error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Reached only when every step above succeeded.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
