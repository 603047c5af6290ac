/*
 * A modal dialog that connects to a device over RAPI, reads its directory listing once in the
 * constructor, and shows it as a tree for picking one directory. The constructor turns the sorted
 * flat listing into nested nodes with a stack of open ancestors, then disconnects before the
 * dialog is shown. Each node's tooltip holds its full device path, which the OK handler copies
 * into the selection that getDirectory returns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OpenNETCF.Desktop.Communication;

namespace com.ellerix.rss
{
	public class RAPIFileSelector : Form
	{
		#region "member variables"

		private System.ComponentModel.IContainer components = null;
		private Button okButton;
		private Button cancelButton;
		private Button createDirectory;
		private TreeView directories;

		/// <summary>
		/// Holds the path passed to the constructor until OK succeeds, when it becomes the chosen
		/// node's full path; after Cancel it is unchanged.
		/// </summary>
		private string currentSelection;

		#endregion

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.createDirectory = new System.Windows.Forms.Button();
			this.directories = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(87, 231);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(168, 231);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// createDirectory
			// 
			this.createDirectory.Location = new System.Drawing.Point(249, 231);
			this.createDirectory.Name = "createDirectory";
			this.createDirectory.Size = new System.Drawing.Size(103, 23);
			this.createDirectory.TabIndex = 3;
			this.createDirectory.Text = "Create Directory";
			this.createDirectory.UseVisualStyleBackColor = true;
			this.createDirectory.Click += new System.EventHandler(this.createDirectory_Click);
			// 
			// directories
			// 
			this.directories.Location = new System.Drawing.Point(9, 12);
			this.directories.Name = "directories";
			this.directories.Size = new System.Drawing.Size(415, 213);
			this.directories.TabIndex = 0;
			// 
			// RAPIFileSelector
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(436, 266);
			this.Controls.Add(this.directories);
			this.Controls.Add(this.createDirectory);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RAPIFileSelector";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Device Directory Selector...";
			this.ResumeLayout(false);
		}
		public RAPIFileSelector(String selection)
		{
			this.currentSelection = selection;

			InitializeComponent();
			createDirectory.Visible = false;

			this.UseWaitCursor = true;

			// initialize the connection...
			RAPI rapi = new RAPI();
			if(!rapi.DevicePresent)
			{
				throw new Exception("There does not appear to be a device connected at the moment.");
			}

			rapi.Connect(true, 5);
			if(!rapi.Connected)
			{
				throw new Exception("Could not connect to the device.");
			}

			List<Directory> dirs = DirectoryMakerUtilities.sort(RAPIDirectoryMaker.makeListing(rapi,""));
			rapi.Disconnect();
			rapi.Dispose();
			if(dirs.Count != 0)
			{
				Stack<TreeNode> stack = new Stack<TreeNode>();
				TreeNode baseNode = new TreeNode("\\");
				baseNode.ToolTipText = "\\";
				this.directories.Nodes.Add(baseNode);
				// The first sorted entry is not added as a node; the hand-made root node takes its
				// place.
				dirs.Remove(dirs[0]);
				stack.Push(baseNode);

				foreach(Directory d in dirs)
				{
					TreeNode last = null;

					// Pop back up the tree until the root or the node whose full path and a separator
					// prefix this directory, which relies on the sorted listing putting every parent
					// before its children.
					do
					{
						last = stack.Pop();
					}
					while(last != baseNode && !d.getDirectory().StartsWith(last.ToolTipText + "\\"));

					// Example: parent "\Windows" and directory "\Windows\Fonts" leave "\Fonts",
					// trimmed below to "Fonts"; under the root "\" the remainder has no leading
					// separator.
					String name = d.getDirectory().Substring(last.ToolTipText.Length);
					if(name.StartsWith("\\"))
					{
						name = name.Substring(1);
					}

					TreeNode node = new TreeNode(name);
					node.ToolTipText = d.getDirectory();

					// Preselection needs an exact, case-sensitive match with a listed path.
					if(d.getDirectory().Equals(this.currentSelection))
					{
						this.directories.SelectedNode = node;
					}

					last.Nodes.Add(node);
					// The parent goes back under the new node so the next entry's pop loop can
					// still reach it.
					stack.Push(last);
					stack.Push(node);
				}
			}
			else
			{
				throw new Exception("Could not acquire any directories from the device.  Please check the error log.");
			}

			this.UseWaitCursor = false;
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			if(this.directories.SelectedNode == null)
			{
				MessageBox.Show("You must specify a directory, or select cancel.", "No selection.", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			// Re-confirming the current directory skips the sub-directory warning.
			bool change = !this.currentSelection.Equals(directories.SelectedNode.ToolTipText);

			if(change && this.directories.SelectedNode.Nodes.Count != 0)
			{
				if(MessageBox.Show("The directory you have selected, " + directories.SelectedNode.ToolTipText + ", has sub-directories.\n\nDuring a sync, THESE DIRECTORIES AND FILES WILL BE REMOVED.\n\nAre you sure this is what you want to do?", "Selection has sub-directories.", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				{
					return;
				}
			}
			
			this.currentSelection = this.directories.SelectedNode.ToolTipText;
			// Makes ShowDialog return OK; Cancel returns DialogResult.Cancel through the button's
			// own setting.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
		private void createDirectory_Click(object sender, EventArgs e)
		{
			if(this.currentSelection == null)
			{
				MessageBox.Show("Please select the parent directory first.", "No selection.", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}
		/// <summary>
		/// Returns the chosen path after OK, otherwise the constructor's argument.
		/// </summary>
		public String getDirectory()
		{
			return this.currentSelection;
		}
	}
}
