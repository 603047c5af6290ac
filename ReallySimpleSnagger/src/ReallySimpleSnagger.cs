/*
 * A main window for managing a list of sites. Main lets only the first running copy through,
 * initializes RSSConfig and runs this form. The form keeps a Sites object and shows its entries as
 * URL and Title rows in siteList. Buttons and their matching menu items share handlers that add,
 * edit, delete or purge entries through sites, then refresh one row or rebuild them all. An update
 * runs sites.update on a separate thread while the form is hidden and a VisualProgress window is
 * shown; vp doubles as the busy flag, and cleanUpdate clears it back on the UI thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;

using log4net;
using Shell32;


using com.ellerix.networking;

namespace com.ellerix.rss {
    /// <summary>
    /// Keeps siteList in step with sites by URL. The Edit, Delete and Purge Site controls are
    /// enabled only while a selected row still maps to a Site.
    /// </summary>
    public class ReallySimpleSnagger : Form {
        // Log for this class
        static ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        private const string NAME = "ReallySimpleSnagger";
        private const string VERSION = "0.1beta";
        private System.Windows.Forms.GroupBox siteGroup;
        private System.Windows.Forms.ListView siteList;
        private System.Windows.Forms.Button newButton;
        private System.Windows.Forms.Button editButton;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button updateButton;
        private System.Windows.Forms.Button exitButton;

        /// <summary>
        /// Model behind siteList. Handlers find the Site for a row by passing the row's
        /// first-column text, the URL, to sites.getSite.
        /// </summary>
        private Sites sites;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button exploreButton;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem fileMenu;
        private System.Windows.Forms.MenuItem menuItemUpdate;
        private System.Windows.Forms.MenuItem menuItemOutputFolder;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuItemSeparator;
        private System.Windows.Forms.MenuItem siteMenu;
        private System.Windows.Forms.MenuItem menuItemNewSite;
        private System.Windows.Forms.MenuItem menuItemEditSite;
        private System.Windows.Forms.MenuItem menuItemDeleteSite;
        private System.Windows.Forms.MenuItem helpMenu;
        private System.Windows.Forms.MenuItem menuItemEmail;
        private System.Windows.Forms.MenuItem menuItemHelpWeb;
        private System.Windows.Forms.MenuItem menuItemSeparator2;
        private System.Windows.Forms.MenuItem menuItemProperties;
        private System.Windows.Forms.MenuItem menuItemOPMLSeparator;
        private System.Windows.Forms.MenuItem menuItemImportOPML;
        private System.Windows.Forms.MenuItem menuItemExportOPML;
        private System.Windows.Forms.OpenFileDialog opmlImportFileDialog;
        private System.Windows.Forms.SaveFileDialog opmlExportFileDialog;
        private System.Windows.Forms.MenuItem menuItemPurgeSeparator;
        private System.Windows.Forms.MenuItem menuItemPurgeSite;
        private System.Windows.Forms.MenuItem menuItemPurgeAllSites;
        private System.Windows.Forms.MenuItem menuItemSupportForum;
        private ToolTip tooltip;

        /// <summary>
        /// Progress window of the running update. It is set just before the worker thread starts
        /// and reset to null by cleanUpdate, so updateButton_Click treats non-null as an update in
        /// progress.
        /// </summary>
        private VisualProgress vp;

        public ReallySimpleSnagger() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            initializeTooltip();

            // Our name
            this.Text = NAME + " Version " + VERSION;

            // Nothing is selected yet, so the selection-dependent controls start disabled;
            // fillSiteList later recomputes them through siteList_IndexChanged.
            editButton.Enabled = false;
            deleteButton.Enabled = false;
            menuItemDeleteSite.Enabled = false;
            menuItemEditSite.Enabled = false;
            menuItemPurgeSite.Enabled = false;

            // Setup our headers
            int width = siteList.Width / 2 - 10;
            // Each column gets half the list width less 10, e.g. the 616-pixel designer width
            // gives 298 per column. The widths are set only here, not in OnResize.
            ColumnHeader header = new ColumnHeader();
            header.Text = "URL";
            header.Width = width;
            siteList.Columns.Add( header );
            header = new ColumnHeader();
            header.Text = "Title";
            siteList.Columns.Add( header );
            header.Width = width;
            siteList.View = View.Details;
            // Double-clicking a row opens the same editor as the Edit button.
            siteList.DoubleClick += new EventHandler( siteList_DoubleClick );
            siteList.SelectedIndexChanged += new EventHandler( siteList_IndexChanged );

            // Setup our sites
            sites = new Sites();
            // Runs after sites is created, since fillSiteList reads every entry from it.
            fillSiteList();
        }

        /// <summary>
        /// Rebuilds every row from sites after changes that affect several entries, such as delete
        /// or import. Clearing first keeps rows from being duplicated.
        /// </summary>
        private void fillSiteList() {
            siteList.Items.Clear();

            List<Site> siteCollection = sites.getSites();
            foreach ( Site s in siteCollection ) {
                addSite( s );
            }

            // Create a null-event
            siteList_IndexChanged( null, null );
        }

        private void initializeTooltip() {
            tooltip.SetToolTip( newButton, "Add a new site to the list." );
            tooltip.SetToolTip( editButton, "Edit the currently selected site." );
            tooltip.SetToolTip( deleteButton, "Delete the currently selected site." );
            tooltip.SetToolTip( updateButton, "Update all the sites for your next sync." );
            tooltip.SetToolTip( exitButton, "Exit ReallySimpleSnagger" );
            tooltip.SetToolTip( exploreButton, "Open the Output Folder." );
        }

        /// <summary>
        /// Runs the manual layout once at load so the controls match the real window size before
        /// the user sees them.
        /// </summary>
        protected override void OnLoad( EventArgs e ) {
            base.OnLoad( e );
            OnResize( e );
        }

        /// <summary>
        /// Places the controls by hand from the window size. The group fills the top, the list
        /// takes the group width minus the side button column, and the three side buttons stack at
        /// its right. The bottom buttons sit centred below the group. Example: a width of 800 with
        /// button widths 75, 75 and 88 gives 75+75+88+30 = 268, so the first bottom button starts
        /// at 400 - 134 = 266.
        /// </summary>
        protected override void OnResize( EventArgs e ) {
            base.OnResize( e );

            siteGroup.Left = 10;
            siteGroup.Top = 10;
            siteGroup.Width = this.Width - 30;
            // Subtracts 60, the Update button's height and a 20 gap, so the bottom row fits
            // beneath the group.
            siteGroup.Height = this.Height - 60 - updateButton.Height - 20;

            siteList.Left = siteGroup.Left + 10;
            siteList.Top = siteGroup.Top + 10;
            siteList.Width = siteGroup.Width - newButton.Width - 40;
            siteList.Height = siteGroup.Height - 30;

            int nbLeft = siteList.Left + siteList.Width + 10;
            newButton.Left = nbLeft;
            newButton.Top = siteGroup.Top + 10;
            editButton.Left = nbLeft;
            editButton.Top = newButton.Top + newButton.Height + 10;
            deleteButton.Left = nbLeft;
            deleteButton.Top = editButton.Top + editButton.Height + 10;

            int buttonTop = siteGroup.Top + siteGroup.Height + 10;
            // Max with 0 keeps the bottom row from starting left of the window edge when the
            // window is narrower than the three buttons.
            nbLeft = Math.Max( this.Width / 2 - ( updateButton.Width + exitButton.Width + exploreButton.Width + 30 ) / 2, 0 );
            updateButton.Left = nbLeft;
            updateButton.Top = buttonTop;
            exploreButton.Left = updateButton.Left + updateButton.Width + 10;
            exploreButton.Top = buttonTop;

            exitButton.Left = exploreButton.Left + exploreButton.Width + 10;
            exitButton.Top = buttonTop;
        }

        /// <summary>
        /// Column order matters: the URL must be the item text, because every handler looks the
        /// Site up by item.Text.
        /// </summary>
        private void addSite( Site s ) {
            siteList.Items.Add( new ListViewItem( new string[] { s.getURL(), s.getTitle() } ) );
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if ( disposing ) {
                if ( components != null )
                    components.Dispose();
            }

            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ReallySimpleSnagger ) );
            this.siteGroup = new System.Windows.Forms.GroupBox();
            this.deleteButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.newButton = new System.Windows.Forms.Button();
            this.siteList = new System.Windows.Forms.ListView();
            this.updateButton = new System.Windows.Forms.Button();
            this.exitButton = new System.Windows.Forms.Button();
            this.tooltip = new System.Windows.Forms.ToolTip( this.components );
            this.exploreButton = new System.Windows.Forms.Button();
            this.mainMenu = new System.Windows.Forms.MainMenu( this.components );
            this.fileMenu = new System.Windows.Forms.MenuItem();
            this.menuItemUpdate = new System.Windows.Forms.MenuItem();
            this.menuItemOutputFolder = new System.Windows.Forms.MenuItem();
            this.menuItemOPMLSeparator = new System.Windows.Forms.MenuItem();
            this.menuItemImportOPML = new System.Windows.Forms.MenuItem();
            this.menuItemExportOPML = new System.Windows.Forms.MenuItem();
            this.menuItemSeparator2 = new System.Windows.Forms.MenuItem();
            this.menuItemProperties = new System.Windows.Forms.MenuItem();
            this.menuItemSeparator = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.siteMenu = new System.Windows.Forms.MenuItem();
            this.menuItemNewSite = new System.Windows.Forms.MenuItem();
            this.menuItemEditSite = new System.Windows.Forms.MenuItem();
            this.menuItemDeleteSite = new System.Windows.Forms.MenuItem();
            this.menuItemPurgeSeparator = new System.Windows.Forms.MenuItem();
            this.menuItemPurgeSite = new System.Windows.Forms.MenuItem();
            this.menuItemPurgeAllSites = new System.Windows.Forms.MenuItem();
            this.helpMenu = new System.Windows.Forms.MenuItem();
            this.menuItemEmail = new System.Windows.Forms.MenuItem();
            this.menuItemSupportForum = new System.Windows.Forms.MenuItem();
            this.menuItemHelpWeb = new System.Windows.Forms.MenuItem();
            this.opmlImportFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.opmlExportFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.siteGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // siteGroup
            // 
            this.siteGroup.Controls.Add( this.deleteButton );
            this.siteGroup.Controls.Add( this.editButton );
            this.siteGroup.Controls.Add( this.newButton );
            this.siteGroup.Controls.Add( this.siteList );
            this.siteGroup.Location = new System.Drawing.Point( 8, 8 );
            this.siteGroup.Name = "siteGroup";
            this.siteGroup.Size = new System.Drawing.Size( 760, 304 );
            this.siteGroup.TabIndex = 0;
            this.siteGroup.TabStop = false;
            this.siteGroup.Text = "Sites";
            // 
            // deleteButton
            // 
            this.deleteButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.deleteButton.Location = new System.Drawing.Point( 648, 120 );
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size( 75, 23 );
            this.deleteButton.TabIndex = 3;
            this.deleteButton.Text = "&Delete";
            this.deleteButton.Click += new System.EventHandler( this.deleteButton_Click );
            // 
            // editButton
            // 
            this.editButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.editButton.Location = new System.Drawing.Point( 648, 72 );
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size( 75, 23 );
            this.editButton.TabIndex = 2;
            this.editButton.Text = "&Edit";
            this.editButton.Click += new System.EventHandler( this.editButton_Click );
            // 
            // newButton
            // 
            this.newButton.Location = new System.Drawing.Point( 648, 32 );
            this.newButton.Name = "newButton";
            this.newButton.Size = new System.Drawing.Size( 75, 23 );
            this.newButton.TabIndex = 1;
            this.newButton.Text = "&New Site";
            this.newButton.Click += new System.EventHandler( this.newButton_Click );
            // 
            // siteList
            // 
            this.siteList.FullRowSelect = true;
            this.siteList.HideSelection = false;
            this.siteList.Location = new System.Drawing.Point( 8, 24 );
            this.siteList.MultiSelect = false;
            this.siteList.Name = "siteList";
            this.siteList.Size = new System.Drawing.Size( 616, 272 );
            this.siteList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.siteList.TabIndex = 0;
            this.siteList.UseCompatibleStateImageBehavior = false;
            // 
            // updateButton
            // 
            this.updateButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.updateButton.Location = new System.Drawing.Point( 80, 336 );
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size( 75, 23 );
            this.updateButton.TabIndex = 1;
            this.updateButton.Text = "&Update";
            this.updateButton.Click += new System.EventHandler( this.updateButton_Click );
            // 
            // exitButton
            // 
            this.exitButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.exitButton.Location = new System.Drawing.Point( 200, 336 );
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size( 75, 23 );
            this.exitButton.TabIndex = 2;
            this.exitButton.Text = "E&xit";
            this.exitButton.Click += new System.EventHandler( this.exitButton_Click );
            // 
            // exploreButton
            // 
            this.exploreButton.Location = new System.Drawing.Point( 320, 336 );
            this.exploreButton.Name = "exploreButton";
            this.exploreButton.Size = new System.Drawing.Size( 88, 23 );
            this.exploreButton.TabIndex = 3;
            this.exploreButton.Text = "Output Folder";
            this.exploreButton.Click += new System.EventHandler( this.exploreButton_Click );
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
            this.fileMenu,
            this.siteMenu,
            this.helpMenu} );
            // 
            // fileMenu
            // 
            this.fileMenu.Index = 0;
            this.fileMenu.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
            this.menuItemUpdate,
            this.menuItemOutputFolder,
            this.menuItemOPMLSeparator,
            this.menuItemImportOPML,
            this.menuItemExportOPML,
            this.menuItemSeparator2,
            this.menuItemProperties,
            this.menuItemSeparator,
            this.menuItemExit} );
            this.fileMenu.Text = "&File";
            // 
            // menuItemUpdate
            // 
            this.menuItemUpdate.Index = 0;
            this.menuItemUpdate.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.menuItemUpdate.Text = "&Update";
            this.menuItemUpdate.Click += new System.EventHandler( this.menuItemUpdate_Click );
            // 
            // menuItemOutputFolder
            // 
            this.menuItemOutputFolder.Index = 1;
            this.menuItemOutputFolder.Text = "Explore &Output Folder";
            this.menuItemOutputFolder.Click += new System.EventHandler( this.menuItemOutputFolder_Click );
            // 
            // menuItemOPMLSeparator
            // 
            this.menuItemOPMLSeparator.Index = 2;
            this.menuItemOPMLSeparator.Text = "-";
            // 
            // menuItemImportOPML
            // 
            this.menuItemImportOPML.Index = 3;
            this.menuItemImportOPML.Text = "&Import OPML File";
            this.menuItemImportOPML.Click += new System.EventHandler( this.menuItemImportOPML_Click );
            // 
            // menuItemExportOPML
            // 
            this.menuItemExportOPML.Index = 4;
            this.menuItemExportOPML.Text = "&Export OPML File";
            this.menuItemExportOPML.Click += new System.EventHandler( this.menuItemExportOPML_Click );
            // 
            // menuItemSeparator2
            // 
            this.menuItemSeparator2.Index = 5;
            this.menuItemSeparator2.Text = "-";
            // 
            // menuItemProperties
            // 
            this.menuItemProperties.Index = 6;
            this.menuItemProperties.Text = "&Properties";
            this.menuItemProperties.Click += new System.EventHandler( this.menuItemProperties_Click );
            // 
            // menuItemSeparator
            // 
            this.menuItemSeparator.Index = 7;
            this.menuItemSeparator.Text = "-";
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 8;
            this.menuItemExit.Text = "E&xit";
            this.menuItemExit.Click += new System.EventHandler( this.menuItemExit_Click );
            // 
            // siteMenu
            // 
            this.siteMenu.Index = 1;
            this.siteMenu.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
            this.menuItemNewSite,
            this.menuItemEditSite,
            this.menuItemDeleteSite,
            this.menuItemPurgeSeparator,
            this.menuItemPurgeSite,
            this.menuItemPurgeAllSites} );
            this.siteMenu.Text = "&Site";
            // 
            // menuItemNewSite
            // 
            this.menuItemNewSite.Index = 0;
            this.menuItemNewSite.Shortcut = System.Windows.Forms.Shortcut.Ins;
            this.menuItemNewSite.Text = "&New";
            this.menuItemNewSite.Click += new System.EventHandler( this.menuItemNewSite_Click );
            // 
            // menuItemEditSite
            // 
            this.menuItemEditSite.Index = 1;
            this.menuItemEditSite.Text = "&Edit";
            this.menuItemEditSite.Click += new System.EventHandler( this.menuItemEditSite_Click );
            // 
            // menuItemDeleteSite
            // 
            this.menuItemDeleteSite.Index = 2;
            this.menuItemDeleteSite.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.menuItemDeleteSite.Text = "&Delete";
            this.menuItemDeleteSite.Click += new System.EventHandler( this.menuItemDeleteSite_Click );
            // 
            // menuItemPurgeSeparator
            // 
            this.menuItemPurgeSeparator.Index = 3;
            this.menuItemPurgeSeparator.Text = "-";
            // 
            // menuItemPurgeSite
            // 
            this.menuItemPurgeSite.Index = 4;
            this.menuItemPurgeSite.Text = "&Purge Site";
            this.menuItemPurgeSite.Click += new System.EventHandler( this.menuItemPurgeSite_Click );
            // 
            // menuItemPurgeAllSites
            // 
            this.menuItemPurgeAllSites.Index = 5;
            this.menuItemPurgeAllSites.Text = "Purge &All Sites";
            this.menuItemPurgeAllSites.Click += new System.EventHandler( this.menuItemPurgeAllSites_Click );
            // 
            // helpMenu
            // 
            this.helpMenu.Index = 2;
            this.helpMenu.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
            this.menuItemEmail,
            this.menuItemSupportForum,
            this.menuItemHelpWeb} );
            this.helpMenu.Text = "&Help";
            // 
            // menuItemEmail
            // 
            this.menuItemEmail.Index = 0;
            this.menuItemEmail.Text = "&E-mail Support";
            this.menuItemEmail.Click += new System.EventHandler( this.menuItemEmail_Click );
            // 
            // menuItemSupportForum
            // 
            this.menuItemSupportForum.Index = 1;
            this.menuItemSupportForum.Text = "Support &Forum";
            this.menuItemSupportForum.Click += new System.EventHandler( this.menuItemSupportForum_Click );
            // 
            // menuItemHelpWeb
            // 
            this.menuItemHelpWeb.Index = 2;
            this.menuItemHelpWeb.Text = "On the &Web";
            this.menuItemHelpWeb.Click += new System.EventHandler( this.menuItemHelpWeb_Click );
            // 
            // opmlImportFileDialog
            // 
            this.opmlImportFileDialog.DefaultExt = "opml";
            this.opmlImportFileDialog.Filter = "OPML Files|*.opml|All files|*.*";
            this.opmlImportFileDialog.RestoreDirectory = true;
            this.opmlImportFileDialog.Title = "Import OPML";
            // 
            // opmlExportFileDialog
            // 
            this.opmlExportFileDialog.DefaultExt = "opml";
            this.opmlExportFileDialog.Filter = "OPML files|*.opml|All files|*.*";
            this.opmlExportFileDialog.RestoreDirectory = true;
            this.opmlExportFileDialog.Title = "Export OPML...";
            // 
            // ReallySimpleSnagger
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
            this.CancelButton = this.exitButton;
            this.ClientSize = new System.Drawing.Size( 776, 366 );
            this.Controls.Add( this.exploreButton );
            this.Controls.Add( this.exitButton );
            this.Controls.Add( this.updateButton );
            this.Controls.Add( this.siteGroup );
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.Menu = this.mainMenu;
            this.Name = "ReallySimpleSnagger";
            this.Text = "ReallySimpleSnagger";
            this.siteGroup.ResumeLayout( false );
            this.ResumeLayout( false );

        }
        #endregion

        [STAThread]
        static void Main() {
            // Only the instance for which isSingleInstance is true builds the form; any other
            // launch calls RaiseOtherProcess and returns. The using block disposes spi after
            // Application.Run returns.
            using ( SingleProgramInstance spi = new SingleProgramInstance( "x5k6yz" ) ) {
                if ( spi.isSingleInstance() ) {
                    try {
                        // RSSConfig is initialized before the form is constructed. An exception
                        // from either step, or one escaping the message loop, is logged as fatal
                        // and shown in a message box instead of ending the process unreported.
                        RSSConfig.initialize( "RSS" );

                        Application.Run( new ReallySimpleSnagger() );
                    } catch ( Exception e ) {
                        log.Fatal( "Uncaught exception: " + e.Message, e );
                        MessageBox.Show( "Error starting ReallySimpleSnagger\n\n" + e.Message, "Error starting...", MessageBoxButtons.OK, MessageBoxIcon.Error );
                    }
                } else {
                    spi.RaiseOtherProcess();
                }
            }
        }

        #region Event Handling
        /// <summary>
        /// Ends the message loop, so Application.Run in Main returns.
        /// </summary>
        void exitButton_Click( object sender, EventArgs e ) {
            Application.Exit();
        }

        private void menuItemExit_Click( object sender, EventArgs e ) {
            exitButton_Click( sender, e );
        }

        /// <summary>
        /// Update the feeds
        /// </summary>
        private void update() {
            // This runs on the worker thread. A failure is logged here, as an exception escaping
            // the worker thread would end the program. The finally block restores the form and
            // clears vp even if sites.update throws. Without it the window would stay hidden and
            // every later update would be refused.
            try {
                // Both vp and a LogUpdate are added to mup, and mup is the single progress object
                // handed to sites.update.
                MultiUpdateProgress mup = new MultiUpdateProgress();
                mup.add( vp );
                mup.add( new LogUpdate() );

                sites.update( mup );
            } catch ( Exception e ) {
                log.Error( "Unable to update the sites: " + e.Message, e );
            } finally {
                cleanUpdate();
            }
        }

        private delegate void cleanUpdateCallback();
        /// <summary>
        /// Can be called from the worker thread. In that case it re-runs itself synchronously on
        /// the UI thread through Invoke, because the form and vp may only be touched on the thread
        /// that created them.
        /// </summary>
        private void cleanUpdate() {
            if ( this.InvokeRequired ) {
                cleanUpdateCallback cb = new cleanUpdateCallback( cleanUpdate );
                this.Invoke( cb );
            } else {
                this.Visible = true;
                vp.Close();
                // Resetting vp to null is what lets updateButton_Click start another update.
                vp = null;
            }
        }

        void updateButton_Click( object sender, EventArgs e ) {
            // The lock makes the test of vp and the start of the worker one step, so a second
            // click cannot start a second thread.
            lock ( this ) {
                if ( vp == null ) {
                    Thread t = new Thread( new ThreadStart( update ) );
                    // The form is hidden and vp is created before the thread starts. vp is
                    // therefore non-null before update can reach cleanUpdate, which calls
                    // vp.Close.
                    this.Visible = false;
                    vp = new VisualProgress();
                    vp.Show();
                    t.Start();
                } else {
                    log.Warn( "Already Processing?" );
                }
            }
        }

        private void menuItemUpdate_Click( object sender, EventArgs e ) {
            updateButton_Click( sender, e );
        }

        /// <summary>
        /// Loops while the editor returns OK. A URL already in sites brings up a Yes/No/Cancel
        /// prompt, and only Yes reopens the same editor; No or Cancel ends without change. A new
        /// URL is added to sites and as a row, which ends the loop.
        /// </summary>
        void newButton_Click( object sender, EventArgs e ) {
            SiteEditor se = new SiteEditor();
            DialogResult result = se.ShowDialog( this );
            while ( result == DialogResult.OK ) {
                Site s = se.getSite();
                if ( sites.getSite( s.getURL() ) != null ) {
                    // Site already exists
                    if ( MessageBox.Show( "The site that you are attempting to add already exists.\n\nDo you want to try again?", "Site already exists", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question ) != DialogResult.Yes ) {
                        break;
                    }
                    result = se.ShowDialog( this );
                } else {
                    sites.add( s );
                    addSite( s );
                    break;
                }
            }
        }

        private void menuItemNewSite_Click( object sender, EventArgs e ) {
            newButton_Click( sender, e );
        }

        void editButton_Click( object sender, EventArgs e ) {
            // MultiSelect is false, so at most one row is handled. The editor may change the
            // Site's URL or title, so on OK the row text is rewritten from the Site and sites is
            // saved.
            foreach ( System.Windows.Forms.ListViewItem item in siteList.SelectedItems ) {
                Site s = sites.getSite( item.Text );
                if ( s != null ) {
                    SiteEditor se = new SiteEditor( sites, s );
                    if ( se.ShowDialog( this ) == DialogResult.OK ) {
                        item.Text = s.getURL();
                        sites.saveSites();
                        item.SubItems[0].Text = s.getURL();
                        item.SubItems[1].Text = s.getTitle();
                    }
                }
            }
        }

        private void menuItemEditSite_Click( object sender, EventArgs e ) {
            editButton_Click( sender, e );
        }

        private void siteList_DoubleClick( object sender, EventArgs e ) {
            editButton_Click( sender, e );
        }

        private void menuItemPurgeSite_Click( object sender, EventArgs e ) {
            // Button2 makes No the default answer. Any reply other than Yes returns without
            // purging anything.
            if ( MessageBox.Show( "Are you sure you want to purge the content of this site?\n\nThis is an advanced feature and should only be used if you know what you are doing.", "Really purge?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 ) != DialogResult.Yes )
                return;

            foreach ( System.Windows.Forms.ListViewItem item in siteList.SelectedItems ) {
                Site s = sites.getSite( item.Text );
                if ( s != null ) {
                    // Each selected Site purges its items with sites.getSiteReferences() passed
                    // in, and sites is saved once after the loop.
                    s.purgeAllItems( sites.getSiteReferences() );
                }
            }

            sites.saveSites();
        }

        private void menuItemPurgeAllSites_Click( object sender, EventArgs e ) {
            if ( MessageBox.Show( "Are you sure you want to purge the content ALL your sites?\n\nThis is an advanced feature and should only be used if you know what you are doing.", "Really purge?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 ) != DialogResult.Yes )
                return;

            sites.purgeAllSites();
        }

        /// <summary>
        /// fillSiteList also calls this with null arguments, which is harmless because only the
        /// current selection is read. Purge All Sites is not toggled here and stays enabled.
        /// </summary>
        private void siteList_IndexChanged( object sender, EventArgs e ) {
            List<Site> l = makeListOfSelected();
            editButton.Enabled = deleteButton.Enabled = ( l.Count != 0 );
            menuItemDeleteSite.Enabled = menuItemEditSite.Enabled = menuItemPurgeSite.Enabled = editButton.Enabled;
        }

        /// <summary>
        /// Maps each selected row to its Site by URL. Rows whose URL is not found in sites are
        /// skipped, so the result can be shorter than the selection.
        /// </summary>
        private List<Site> makeListOfSelected() {
            List<Site> l = new List<Site>();

            foreach ( System.Windows.Forms.ListViewItem item in siteList.SelectedItems ) {
                Site s = sites.getSite( item.Text );
                if ( s != null ) {
                    l.Add( s );
                }
            }

            return l;
        }

        /// <summary>
        /// Builds one comma-separated URL list for a single confirmation; two sites give "a, b".
        /// After Yes, each site gets its own prompt, where Yes removes it with its content and No
        /// or Cancel removes it without purging. All rows are then rebuilt from sites.
        /// </summary>
        void deleteButton_Click( object sender, EventArgs e ) {
            List<Site> selSites = makeListOfSelected();
            StringBuilder sb = new StringBuilder();
            foreach ( Site s in selSites ) {
                if ( sb.Length > 0 ) {
                    sb.Append( ", " );
                }

                sb.Append( s.getURL() );
            }

            if ( MessageBox.Show( "Are you sure you want to delete the following sites?\n\n" + sb, "Are you sure?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question ) == DialogResult.Yes ) {
                foreach ( Site s in selSites ) {
                    bool purge = false;
                    if ( MessageBox.Show( "Remove the content associated with " + s.getURL() + "?", "Remove content?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question ) == DialogResult.Yes ) {
                        purge = true;
                    } else {
                        purge = false;
                    }

                    sites.remove( s, purge );
                }

                fillSiteList();
            }
        }

        private void menuItemDeleteSite_Click( object sender, EventArgs e ) {
            deleteButton_Click( sender, e );
        }

        /// <summary>
        /// Opens the process's current working directory through the Windows shell, the folder this
        /// form presents as the output folder.
        /// </summary>
        private void exploreButton_Click( object sender, EventArgs e ) {
            Shell32.ShellClass sc = new Shell32.ShellClass();
            sc.Open( System.IO.Directory.GetCurrentDirectory() );
        }

        private void menuItemOutputFolder_Click( object sender, EventArgs e ) {
            exploreButton_Click( sender, e );
        }

        /// <summary>
        /// Hands a mailto link to the shell, which opens it with the system's default mail handler.
        /// </summary>
        private void menuItemEmail_Click( object sender, EventArgs e ) {
            Shell32.ShellClass sc = new Shell32.ShellClass();
            sc.Open( "mailto:support@feedtools.example?subject=RSSv0.1beta" );
        }

        /// <summary>
        /// The shell opens the web address in the default browser; the next handler works the same
        /// way.
        /// </summary>
        private void menuItemHelpWeb_Click( object sender, EventArgs e ) {
            Shell32.ShellClass sc = new Shell32.ShellClass();
            sc.Open( "http://www.feedtools.example/Software/ReallySimpleSnagger/" );
        }

        private void menuItemSupportForum_Click( object sender, EventArgs e ) {
            Shell32.ShellClass sc = new Shell32.ShellClass();
            sc.Open( "http://www.feedtools.example/Boards/viewforum.php?f=1" );
        }

        private void menuItemProperties_Click( object sender, EventArgs e ) {
            // Opens a modal Properties dialog on the same sites object, so any changes it makes
            // apply to the shared model.
            Properties p = new Properties( sites );
            p.ShowDialog();
        }

        private void menuItemImportOPML_Click( object sender, EventArgs e ) {
            DialogResult result = opmlImportFileDialog.ShowDialog();
            if ( result == DialogResult.OK ) {
                // The number of new sites is the change in sites.getSites().Count; e.g. 10 before
                // and 14 after reports 4. The ignored number is importOPML's own return value. On
                // any exception the rows are not refreshed, and the error is logged and shown.
                int totalCount = sites.getSites().Count;
                try {
                    int ignored = sites.importOPML( new URL( "file:///" + opmlImportFileDialog.FileName ) );
                    int newCount = sites.getSites().Count - totalCount;

                    this.fillSiteList();

                    log.Info( "Successfully imported OPML; new: " + newCount + "; ignored: " + ignored );
                    MessageBox.Show( "Successfully imported " + newCount + " from the OPML source.\n\nI have ignored " + ignored + " sites that either already existed or are text-only.", "Import OPML Successful", MessageBoxButtons.OK, MessageBoxIcon.Information );
                } catch ( Exception exc ) {
                    log.Error( "Unable to import OPML file from " + opmlImportFileDialog.FileName, exc );
                    MessageBox.Show( "Unable to import OPML from " + opmlImportFileDialog.FileName + ", because " + exc.Message, "Error importing OPML", MessageBoxButtons.OK, MessageBoxIcon.Error );
                }
            }
        }

        private void menuItemExportOPML_Click( object sender, EventArgs e ) {
            DialogResult result = opmlExportFileDialog.ShowDialog();
            if ( result == DialogResult.OK ) {
                // toOPML runs outside the try, so only a failure to save the document is caught
                // and reported. A successful save writes only a log line and shows no message.
                XmlDocument doc = sites.toOPML();
                try {
                    doc.Save( opmlExportFileDialog.FileName );
                    log.Info( "Successfully exported OPML." );
                } catch ( Exception exc ) {
                    log.Error( "Unable to export OPML file to " + opmlExportFileDialog.FileName, exc );
                    MessageBox.Show( "Unable to export OPML file to " + opmlExportFileDialog.FileName + ", because " + exc.Message, "Error exporting OPML", MessageBoxButtons.OK, MessageBoxIcon.Error );
                }
            }
        }
        #endregion
    }
}
