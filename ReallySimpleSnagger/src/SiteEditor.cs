/*
 * Provides a dialog for creating or editing one Site. The two constructors fill the controls,
 * first from the RSSConfig defaults and then, when editing, from an existing Site. OK copies the
 * control values back into that Site, and getSite hands it to the caller. Test Link downloads the
 * URL and reports whether FeedFactory recognises it as a feed; otherwise it searches the HTML for
 * an alternate feed link to offer instead. Purge removes the site's downloaded items through the
 * SiteRefs taken from Sites, then saves the site list. Positions are computed by hand in OnResize,
 * which OnLoad also calls once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using com.ellerix.networking;
using com.ellerix.feeds;
using com.ellerix.html;
using System.Reflection;

namespace com.ellerix.rss {
    /// <summary>
    /// OK changes a Site in place: the object passed to the editing constructor, or the blank one
    /// made by the default constructor. Cancel writes nothing from the controls back into it.
    /// </summary>
    public class SiteEditor : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox url;
        private System.Windows.Forms.Label urlLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox siteGroup;
        private System.Windows.Forms.Button testLinkButton;
        private System.Windows.Forms.ToolTip tooltip;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.TextBox title;
        private System.Windows.Forms.Label maxEntriesLabel;
        private System.Windows.Forms.NumericUpDown maxEntries;
        private System.Windows.Forms.CheckBox generateRSS;
        private System.Windows.Forms.CheckBox saveEnclosures;
        
        /// <summary>
        /// The logger is named after this class, and only the error path of Test Link writes to it.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);
        private System.Windows.Forms.Button purgeButton;
        /// <summary>
        /// Only the editing constructor sets this, so it is null in a dialog for a new site.
        /// </summary>
        private Sites sites;
        /// <summary>
        /// This is never null after construction: the default constructor creates a blank Site, and
        /// the editing constructor replaces it with the one passed in.
        /// </summary>
        private Site site;
        private System.Windows.Forms.CheckBox indexDescriptions;
        private System.Windows.Forms.RadioButton descriptionOld;
        private System.Windows.Forms.RadioButton descriptionNew;
        private System.Windows.Forms.RadioButton descriptionBoth;
        private System.Windows.Forms.Button urlTestLinkButton;
        /// <summary>
        /// Only the editing constructor fills this, from sites, and purgeButton_Click refuses to
        /// run while it is null.
        /// </summary>
        private SiteRefs refs;

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteEditor"/> class.
        /// </summary>
        public SiteEditor() {
            // This must run first, because every line after it reads or sets controls that it
            // creates.
            InitializeComponent();
            // A new dialog edits a blank Site, and there are no references to purge from, so Purge
            // stays disabled.
            this.site = new Site("");
            purgeButton.Enabled = false;
            // A new site starts from the global RSSConfig settings. The editing constructor runs
            // this one first through this() and then overwrites these values with the site's own.
            this.maxEntries.Value = RSSConfig.getMaximumPagesToKeep();
            configureIndexDescriptions(RSSConfig.getDescriptionInIndex());
            this.saveEnclosures.Checked = RSSConfig.getSaveEnclosures();
            this.generateRSS.Checked = RSSConfig.getGenerateRSS();
        }

        /// <summary>
        /// Maps the stored IndexDescriptions value onto the checkbox and one of three radio
        /// buttons. okButton_Click performs the reverse mapping when the dialog is accepted.
        /// </summary>
        private void configureIndexDescriptions(IndexDescriptions desc) {
            switch (desc) {
                case IndexDescriptions.NEW:
                    indexDescriptions.Checked = true;
                    this.descriptionNew.Checked = true;
                    break;
                case IndexDescriptions.OLD:
                    indexDescriptions.Checked = true;
                    this.descriptionOld.Checked = true;
                    break;
                // Any unrecognised value is shown the same way as BOTH.
                default:
                case IndexDescriptions.BOTH:
                    indexDescriptions.Checked = true;
                    this.descriptionBoth.Checked = true;
                    break;
                case IndexDescriptions.NONE:
                    indexDescriptions.Checked = false;
                    // With descriptions off, Both is still selected, so ticking the box again
                    // starts from BOTH.
                    this.descriptionBoth.Checked = true;
                    break;
            }
            // Called directly so the radio buttons' enabled state matches the checkbox before any
            // user change raises the event.
            indexDescriptions_CheckedChanged(null, null);
            // Each call adds another subscription. For an edited site the constructor chain calls
            // this method twice, so the handler runs twice per change; it only copies one boolean,
            // so the result is the same.
            indexDescriptions.CheckedChanged += new EventHandler(indexDescriptions_CheckedChanged);
        }

        /// <summary>
        /// The three radio buttons are only usable while the index-descriptions box is ticked.
        /// </summary>
        private void indexDescriptions_CheckedChanged(object sender, EventArgs e) {
            // Unticking the box disables the radios but keeps their Checked state, so the earlier
            // choice is still selected when the box is ticked again.
            this.descriptionNew.Enabled = descriptionBoth.Enabled = descriptionOld.Enabled = indexDescriptions.Checked;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteEditor"/> class.
        /// </summary>
        public SiteEditor(Sites sites, Site s): this() {
            // The site's values are copied into the controls here; nothing is written back to s
            // until OK succeeds.
            this.sites = sites;
            purgeButton.Enabled = true;
            this.site = s;
            // These references are what Purge removes, so Purge is only enabled in this
            // constructor.
            this.refs = sites.getSiteReferences();
            // A null title makes the Equals call below throw, so the Site is expected to return a
            // string for both URL and title.
            this.url.Text = s.getURL();
            this.title.Text = s.getTitle();
            // A title equal to the URL is shown as empty, because the title field is optional.
            if (title.Text.Equals(url.Text))
                title.Text = "";
            // The NumericUpDown maximum is 10000 and its minimum is the default 0; a stored value
            // outside that range throws here.
            maxEntries.Value = s.getMaximumPagesToKeep();
            generateRSS.Checked = s.shouldGenerateRSS();
            saveEnclosures.Checked = s.shouldSaveEnclosures();
            configureIndexDescriptions(s.getDescriptionInIndex());
        }

        /// <summary>
        /// Performs layout and reads the preferences.
        /// </summary>
        /// <param name="e">The <see cref="EventHandler"/>.</param>
        protected override void OnLoad(EventArgs e) {

            // Calling the base class first raises the Load event before the layout and tooltips
            // are applied.
            base.OnLoad(e);
            // Runs the manual layout once at load, since the designer positions are replaced by
            // OnResize.
            OnResize(e);

            tooltip.SetToolTip(testLinkButton, "Loads the URL and discusses some properties of it.");
            tooltip.SetToolTip(urlTestLinkButton, "Loads the URL and discusses some properties of it.");
            tooltip.SetToolTip(purgeButton, "Removes all of the content previously downloaded from this site.");
            tooltip.SetToolTip(title, "Title of the blog; use Test Link to load the description from the blog itself.");
            tooltip.SetToolTip(maxEntries, "Number of RSS Items to keep; large numbers consume more memory.");
            tooltip.SetToolTip(generateRSS, "If you want to use an RSS reader on your device that supports the file:///-url specification.");
            tooltip.SetToolTip(saveEnclosures, "If this is a video blog or a podcast, check this to get the video and/or audio content.");
            tooltip.SetToolTip(indexDescriptions, "In the index generated for RSS and Atom feeds, this indicates whether the description from the feed is shown in the index.");
            tooltip.SetToolTip(descriptionNew, "Only show the descriptions in the index for new items.");
            tooltip.SetToolTip(descriptionOld, "Only show the descriptions in the index for existing items.");
            tooltip.SetToolTip(descriptionBoth, "Show the descriptions in the index for all items.");
        }

        /// <summary>
        /// Lays out the site.
        /// </summary>
        /// <param name="e">The <see cref="EventHandler"/>.</param>
        protected override void OnResize(EventArgs e) {

            base.OnResize(e);

            // The child controls below are placed by adding offsets to siteGroup.Left and Top, and
            // their coordinates are relative to the group.
            this.siteGroup.Left = 10;
            this.siteGroup.Top = 10;
            // The group fills the form, leaving a margin and a row for the buttons below it.
            this.siteGroup.Width = this.Width - 30;
            // For example, a form 330 high with 23-pixel buttons gets a group 247 high. The button
            // row then sits at 10 + 247 + 10 = 267.
            this.siteGroup.Height = this.Height - 60 - okButton.Height;

            this.urlLabel.Left = this.siteGroup.Left + 10;
            this.urlLabel.Top = this.siteGroup.Top + 10;
            this.url.Left = this.urlLabel.Left + this.urlLabel.Width + 10;
            this.url.Top = this.urlLabel.Top;
            // The right edge of the Test Link button lands 10 pixels inside the group: 20 + label
            // + 10 + (W − label − 50 − button) + 10 + button = W − 10.
            this.url.Width = this.siteGroup.Width - urlLabel.Width - 50 - urlTestLinkButton.Width;
            this.urlTestLinkButton.Top = url.Top;
            this.urlTestLinkButton.Left = url.Left + url.Width + 10;

            this.titleLabel.Left = this.siteGroup.Left + 10;
            this.titleLabel.Top = this.urlLabel.Top + this.urlLabel.Height + 10;
            this.title.Left = this.titleLabel.Left + this.titleLabel.Width + 10;
            this.title.Top = this.titleLabel.Top;
            // This uses the same arithmetic as the URL row: 20 + label + 10 + (W − label − 40)
            // puts the title's right edge at W − 10.
            this.title.Width = this.siteGroup.Width - titleLabel.Width - 40;

            this.maxEntriesLabel.Left = this.siteGroup.Left + 10;
            this.maxEntriesLabel.Top = this.titleLabel.Top + this.titleLabel.Height + 10;
            this.maxEntries.Left = this.maxEntriesLabel.Left + this.maxEntriesLabel.Width + 10;
            this.maxEntries.Top = this.maxEntriesLabel.Top;

            this.saveEnclosures.Left = this.maxEntries.Left;
            this.saveEnclosures.Top = this.maxEntriesLabel.Top + this.maxEntriesLabel.Height + 10;

            // All four controls share one row. The radios follow each other left to right by their
            // AutoSize widths, so longer captions push the later ones right.
            this.indexDescriptions.Top = this.descriptionBoth.Top = this.descriptionNew.Top = this.descriptionOld.Top = this.saveEnclosures.Top + this.saveEnclosures.Height + 10;
            this.indexDescriptions.Left = this.saveEnclosures.Left;
            this.descriptionBoth.Left = this.indexDescriptions.Left + this.indexDescriptions.Width;
            this.descriptionNew.Left = this.descriptionBoth.Left + this.descriptionBoth.Width;
            this.descriptionOld.Left = this.descriptionNew.Left + this.descriptionNew.Width;

            this.generateRSS.Left = this.indexDescriptions.Left;
            this.generateRSS.Top = this.indexDescriptions.Top + this.indexDescriptions.Height + 10;

            // The button row starts 10 pixels below the group and uses the same vertical gap as
            // the rows inside it.
            int top = siteGroup.Top + siteGroup.Height + 10;
            // Centres the button row. For example, with Width 616 and buttons 75 wide: (4*75 +
            // 40)/2 = 170, and 308 - 170 = 138. Max keeps the row from starting off the left edge
            // on narrow forms.
            int left = System.Math.Max(Width / 2 - ((4) * okButton.Width + (5-1) * 10) / 2, 0);

            // The four buttons are laid out left to right with 10-pixel gaps, in the order OK,
            // Cancel, Purge, Test Link. Each is assumed to be as wide as okButton, as in the
            // centring sum.
            okButton.Left = left;
            okButton.Top = top;

            cancelButton.Left = okButton.Left + okButton.Width + 10;
            cancelButton.Top = top;

            purgeButton.Left = cancelButton.Left + cancelButton.Width + 10;
            purgeButton.Top = top;

            testLinkButton.Left = purgeButton.Left + purgeButton.Width + 10;
            testLinkButton.Top = top;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The ToolTip is created with this container, so disposing components releases it.
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This creates the controls, nests most of them in siteGroup, wires the Click handlers and
        /// makes OK the AcceptButton and Cancel the CancelButton. The Location values set here are
        /// replaced by OnResize when the form loads.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SiteEditor));
            this.siteGroup = new System.Windows.Forms.GroupBox();
            this.urlTestLinkButton = new System.Windows.Forms.Button();
            this.descriptionOld = new System.Windows.Forms.RadioButton();
            this.descriptionNew = new System.Windows.Forms.RadioButton();
            this.descriptionBoth = new System.Windows.Forms.RadioButton();
            this.indexDescriptions = new System.Windows.Forms.CheckBox();
            this.saveEnclosures = new System.Windows.Forms.CheckBox();
            this.generateRSS = new System.Windows.Forms.CheckBox();
            this.maxEntries = new System.Windows.Forms.NumericUpDown();
            this.maxEntriesLabel = new System.Windows.Forms.Label();
            this.title = new System.Windows.Forms.TextBox();
            this.titleLabel = new System.Windows.Forms.Label();
            this.urlLabel = new System.Windows.Forms.Label();
            this.url = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.testLinkButton = new System.Windows.Forms.Button();
            this.tooltip = new System.Windows.Forms.ToolTip(this.components);
            this.purgeButton = new System.Windows.Forms.Button();
            this.siteGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxEntries)).BeginInit();
            this.SuspendLayout();
            // 
            // siteGroup
            // 
            this.siteGroup.Controls.Add(this.urlTestLinkButton);
            this.siteGroup.Controls.Add(this.descriptionOld);
            this.siteGroup.Controls.Add(this.descriptionNew);
            this.siteGroup.Controls.Add(this.descriptionBoth);
            this.siteGroup.Controls.Add(this.indexDescriptions);
            this.siteGroup.Controls.Add(this.saveEnclosures);
            this.siteGroup.Controls.Add(this.generateRSS);
            this.siteGroup.Controls.Add(this.maxEntries);
            this.siteGroup.Controls.Add(this.maxEntriesLabel);
            this.siteGroup.Controls.Add(this.title);
            this.siteGroup.Controls.Add(this.titleLabel);
            this.siteGroup.Controls.Add(this.urlLabel);
            this.siteGroup.Controls.Add(this.url);
            this.siteGroup.Location = new System.Drawing.Point(8, 16);
            this.siteGroup.Name = "siteGroup";
            this.siteGroup.Size = new System.Drawing.Size(584, 192);
            this.siteGroup.TabIndex = 0;
            this.siteGroup.TabStop = false;
            this.siteGroup.Text = "Site";
            // 
            // urlTestLinkButton
            // 
            this.urlTestLinkButton.Location = new System.Drawing.Point(503, 14);
            this.urlTestLinkButton.Name = "urlTestLinkButton";
            this.urlTestLinkButton.Size = new System.Drawing.Size(75, 23);
            this.urlTestLinkButton.TabIndex = 1;
            this.urlTestLinkButton.Text = "Test Link";
            this.urlTestLinkButton.Click += new System.EventHandler(this.urlTestLinkButton_Click);
            // 
            // descriptionOld
            // 
            this.descriptionOld.AutoSize = true;
            this.descriptionOld.Location = new System.Drawing.Point(509, 116);
            this.descriptionOld.Name = "descriptionOld";
            this.descriptionOld.Size = new System.Drawing.Size(65, 17);
            this.descriptionOld.TabIndex = 10;
            this.descriptionOld.TabStop = true;
            this.descriptionOld.Text = "Only Old";
            this.descriptionOld.UseVisualStyleBackColor = true;
            // 
            // descriptionNew
            // 
            this.descriptionNew.AutoSize = true;
            this.descriptionNew.Location = new System.Drawing.Point(432, 116);
            this.descriptionNew.Name = "descriptionNew";
            this.descriptionNew.Size = new System.Drawing.Size(71, 17);
            this.descriptionNew.TabIndex = 9;
            this.descriptionNew.TabStop = true;
            this.descriptionNew.Text = "Only New";
            this.descriptionNew.UseVisualStyleBackColor = true;
            // 
            // descriptionBoth
            // 
            this.descriptionBoth.AutoSize = true;
            this.descriptionBoth.Location = new System.Drawing.Point(314, 116);
            this.descriptionBoth.Name = "descriptionBoth";
            this.descriptionBoth.Size = new System.Drawing.Size(112, 17);
            this.descriptionBoth.TabIndex = 8;
            this.descriptionBoth.TabStop = true;
            this.descriptionBoth.Text = "Both New and Old";
            this.descriptionBoth.UseVisualStyleBackColor = true;
            // 
            // indexDescriptions
            // 
            this.indexDescriptions.AutoSize = true;
            this.indexDescriptions.Checked = true;
            this.indexDescriptions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.indexDescriptions.Location = new System.Drawing.Point(127, 117);
            this.indexDescriptions.Name = "indexDescriptions";
            this.indexDescriptions.Size = new System.Drawing.Size(181, 17);
            this.indexDescriptions.TabIndex = 7;
            this.indexDescriptions.Text = "Show Feed Descriptions in Index";
            this.indexDescriptions.UseVisualStyleBackColor = true;
            // 
            // saveEnclosures
            // 
            this.saveEnclosures.AutoSize = true;
            this.saveEnclosures.Checked = true;
            this.saveEnclosures.CheckState = System.Windows.Forms.CheckState.Checked;
            this.saveEnclosures.Location = new System.Drawing.Point(128, 94);
            this.saveEnclosures.Name = "saveEnclosures";
            this.saveEnclosures.Size = new System.Drawing.Size(112, 17);
            this.saveEnclosures.TabIndex = 6;
            this.saveEnclosures.Text = "Save Enclosures?";
            this.saveEnclosures.UseVisualStyleBackColor = true;
            // 
            // generateRSS
            // 
            this.generateRSS.AutoSize = true;
            this.generateRSS.Location = new System.Drawing.Point(127, 140);
            this.generateRSS.Name = "generateRSS";
            this.generateRSS.Size = new System.Drawing.Size(101, 17);
            this.generateRSS.TabIndex = 11;
            this.generateRSS.Text = "Generate RSS?";
            this.generateRSS.UseVisualStyleBackColor = true;
            // 
            // maxEntries
            // 
            this.maxEntries.Location = new System.Drawing.Point(128, 68);
            this.maxEntries.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.maxEntries.Name = "maxEntries";
            this.maxEntries.Size = new System.Drawing.Size(120, 20);
            this.maxEntries.TabIndex = 5;
            this.maxEntries.Tag = "";
            // 
            // maxEntriesLabel
            // 
            this.maxEntriesLabel.Location = new System.Drawing.Point(6, 62);
            this.maxEntriesLabel.Name = "maxEntriesLabel";
            this.maxEntriesLabel.Size = new System.Drawing.Size(100, 23);
            this.maxEntriesLabel.TabIndex = 4;
            this.maxEntriesLabel.Text = "Items To Keep";
            // 
            // title
            // 
            this.title.Location = new System.Drawing.Point(128, 42);
            this.title.Name = "title";
            this.title.Size = new System.Drawing.Size(100, 20);
            this.title.TabIndex = 3;
            // 
            // titleLabel
            // 
            this.titleLabel.Location = new System.Drawing.Point(6, 39);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(100, 23);
            this.titleLabel.TabIndex = 2;
            this.titleLabel.Text = "Title (Optional):";
            // 
            // urlLabel
            // 
            this.urlLabel.Location = new System.Drawing.Point(16, 16);
            this.urlLabel.Name = "urlLabel";
            this.urlLabel.Size = new System.Drawing.Size(100, 23);
            this.urlLabel.TabIndex = 1;
            this.urlLabel.Text = "Site:";
            // 
            // url
            // 
            this.url.Location = new System.Drawing.Point(128, 16);
            this.url.Name = "url";
            this.url.Size = new System.Drawing.Size(369, 20);
            this.url.TabIndex = 0;
            this.url.Text = "http://";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(88, 240);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(216, 240);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // testLinkButton
            // 
            this.testLinkButton.Location = new System.Drawing.Point(336, 248);
            this.testLinkButton.Name = "testLinkButton";
            this.testLinkButton.Size = new System.Drawing.Size(75, 23);
            this.testLinkButton.TabIndex = 4;
            this.testLinkButton.Text = "Test Link";
            this.testLinkButton.Click += new System.EventHandler(this.testLinkButton_Click);
            // 
            // purgeButton
            // 
            this.purgeButton.Location = new System.Drawing.Point(469, 243);
            this.purgeButton.Name = "purgeButton";
            this.purgeButton.Size = new System.Drawing.Size(75, 23);
            this.purgeButton.TabIndex = 3;
            this.purgeButton.Text = "Purge";
            this.purgeButton.UseVisualStyleBackColor = true;
            this.purgeButton.Click += new System.EventHandler(this.purgeButton_Click);
            // 
            // SiteEditor
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(608, 294);
            this.Controls.Add(this.purgeButton);
            this.Controls.Add(this.testLinkButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.siteGroup);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SiteEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "SiteEditor";
            this.siteGroup.ResumeLayout(false);
            this.siteGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxEntries)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The button's DialogResult is Cancel, so a caller using ShowDialog sees Cancel and should
        /// ignore the site's fields.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void okButton_Click(object sender, EventArgs e) {
            try {
                // setURL runs first, so an invalid URL is rejected before any other field is
                // written to the site.
                site.setURL(url.Text);
                // The title is stored as typed, even when empty; the editing constructor had
                // already blanked a title equal to the URL.
                site.setTitle(title.Text);
                // The cast drops any fractional part of the decimal Value. Within the control's
                // range the result is between 0 and 10000.
                site.setMaximumPagesToKeep((int)maxEntries.Value);
                site.setGenerateRSS(generateRSS.Checked);
                site.setSaveEnclosures(saveEnclosures.Checked);
                // Starts as None, so ticking the box with no radio button selected also stores
                // None.
                IndexDescriptions desc = IndexDescriptions.NONE;
                // For example, with the box ticked and Only Old selected the result is OLD. With
                // the box unticked it is NONE, whatever radio button is selected.
                if (!indexDescriptions.Checked)
                    desc = IndexDescriptions.NONE;
                else if (descriptionNew.Checked)
                    desc = IndexDescriptions.NEW;
                else if (descriptionBoth.Checked)
                    desc = IndexDescriptions.BOTH;
                else if (descriptionOld.Checked)
                    desc = IndexDescriptions.OLD;
                site.setDescriptionInIndex(desc);
            } catch (MalformedURLException) {
                // The dialog stays open and DialogResult is not set, so the user can correct the
                // URL and press OK again.
                MessageBox.Show("The URL mentioned is invalid.", "Invalid URL.",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                url.Focus();
                return;
            }
            // A ShowDialog caller sees OK only from this line, after every setter has run without
            // a MalformedURLException.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Gets the site being edited.
        /// </summary>
        /// <returns></returns>
        public Site getSite() {
            // Returns the same object the dialog was built with, including any changes made by a
            // successful OK or by Purge.
            return site;
        }

        private void testLinkButton_Click(object sender, EventArgs e) {
            URL u;
            try {
                if (url.Text.IndexOf("://") == -1)
                    url.Text = url.Text.Insert(0, "http://");
                u = new URL(url.Text);
            } catch (MalformedURLException) {
                MessageBox.Show("The URL mentioned is invalid.", "Invalid URL.",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                url.Focus();
                return;
            }

            // The page is downloaded in the UI thread, so the dialog does not respond until the
            // request finishes or fails.
            HTTP h = HTTP.create(null, u);

            try {
                // Any failure from the download, feed detection or HTML parsing below ends up in
                // the general catch at the end.
                string page = h.get();
                // A null result means the content was not recognised as a feed. The HTML is then
                // searched for an alternate link to one.
                Feed f = FeedFactory.create(u, page);
                if (f == null) {
                    // check for an RSS feed thingie.
                    HTMLReader reader = new HTMLReader();
                    string feedURL = null;
                    // parseDocument returns every node, and the loop skips any that are not
                    // HTMLNode.
                    List<Node> nodes = reader.parseDocument(page);
                    foreach (Node n in nodes) {
                        HTMLNode node = n as HTMLNode;
                        // Tag and rel are compared case-insensitively. A link needs type, rel and
                        // href all present before it is considered.
                        if (node != null &&
                            node.getTag().ToLower().Equals("link")
                            && node.hasAttribute("type")
                            && node.hasAttribute("rel")
                            && node.hasAttribute("href")) {
                            string rel = node.getAttribute("rel");
                            if (rel.ToLower().Equals("alternate")) {
                                string type = node.getAttribute("type").ToLower();
                                // Only these four type values count as feed links, compared after
                                // lower-casing. A link with any other type is skipped even when
                                // rel is alternate.
                                if (type.Equals("application/xml")
                                    || type.Equals("application/rss+xml")
                                    || type.Equals("application/atom+xml")
                                    || type.Equals("text/xml")) {

                                    // The href is resolved against the page URL, so relative links
                                    // work. Only the first matching link is used.
                                    feedURL = u.makeReference(node.getAttribute("href")).ToString();
                                    break;
                                }
                            }
                        }
                    }

                    if (feedURL != null) {
                        if (MessageBox.Show(url.Text + " looks like it is an HTML page, and it " +
                            "contains a reference to a feed at "
                            + feedURL + ".\n\nShould I use the feed instead?  If you say no, " +
                            "the page will be downloaded."
                            , "HTML refers to a Feed",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes) {
                            // The feed URL replaces the text and the test runs again on it. If
                            // that address is also HTML with a feed link, the user is asked again.
                            url.Text = feedURL;
                            testLinkButton_Click(sender, e);
                            // Returning here skips the "not a feed" message for the original HTML
                            // page, because the recursive call has already reported on the feed.
                            return;
                        }
                    }

                    // Also reached when the user declines the feed. Either way the page is kept as
                    // HTML.
                    MessageBox.Show(url.Text + " was not detected as a valid feed; it will be " +
                        "downloaded as an HTML page.\n\nIf you think this is an error, please" +
                        " send us an e-mail at support@feedtool.example.", "Not a feed.",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                } else {
                    // A title the user already typed is never overwritten by the feed's title.
                    if (title.Text.Length == 0)
                        title.Text = f.getTitle();
                    // The message quotes the feed's title even when the title box keeps the user's
                    // own text.
                    MessageBox.Show(url.Text + " is a feed.\n\nTitle: " + f.getTitle() +
                        "\nDescription: " + f.getDescription() + "\nType: " +
                        f.getType() + "\nItems: " + f.getNumberOfItems(), "Success",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            } catch (Exception ex) {
                // Any exception is both shown to the user and logged with its stack, and focus
                // returns to the URL box so the address can be corrected.
                MessageBox.Show("Error retreiving content: " + ex.Message, "Error acquiring document.",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                log.Error("Error acquriing content: " + ex.Message, ex);
                url.Focus();
            }
        }

        private void urlTestLinkButton_Click(object sender, EventArgs e) {
            // The two Test Link buttons, one beside the URL and one in the button row, run the
            // same test.
            testLinkButton_Click(sender, e);
        }

        /// <summary>
        /// This does not close the dialog; the purge happens at once, separately from OK or Cancel.
        /// </summary>
        private void purgeButton_Click(object sender, EventArgs e) {
            // Purge needs the site references, which only the editing constructor supplies.
            if (site == null || refs == null) {
                MessageBox.Show("Unable to purge the configuration; it appears that the button should not have been enabled.  Please contact support indicating that you received this message and what lead up to this.", "Unable to purge.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The downloaded items are removed first, and then the site list is saved so the purge
            // persists even if the dialog is cancelled.
            site.purgeAllItems(refs);
            sites.saveSites();
        }
    }
}
