/*
 * Shows an about box that lists the tools reported by the platforms passed to the constructor,
 * grouped by category. The constructor builds the controls, fills in the version label, and then
 * loads every platform's categories into the combo box. While doing so it records in _cat2platform
 * which platform owns each category. Choosing a category stores its text in _selected and refills
 * the list from that platform's tool list. The help button later uses the same _selected key to
 * find the platform's help file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BrineRel
{
	/// <summary>
	/// Summary description for AboutDialog.
	/// </summary>
	public class AboutDialog : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btCopyInfo;
		private System.Windows.Forms.Button btHelp;
		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.ListBox lbComponents;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbCategories;
		private System.Windows.Forms.PictureBox pbLogo;
		private System.Windows.Forms.Label lAppName;
		private System.Windows.Forms.Label lVersion;
		private System.Windows.Forms.Label lCopyright;
		private System.Windows.Forms.LinkLabel lWebLink;
		private System.Windows.Forms.GroupBox groupBox1;

		/// <summary>
		/// Supplied by the caller and read only while the category selector is being filled.
		/// </summary>
		IPlatformInfo[] _platforms;

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutDialog));
			this.label4 = new System.Windows.Forms.Label();
			this.btCopyInfo = new System.Windows.Forms.Button();
			this.btHelp = new System.Windows.Forms.Button();
			this.btOk = new System.Windows.Forms.Button();
			this.lbComponents = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbCategories = new System.Windows.Forms.ComboBox();
			this.pbLogo = new System.Windows.Forms.PictureBox();
			this.lAppName = new System.Windows.Forms.Label();
			this.lVersion = new System.Windows.Forms.Label();
			this.lCopyright = new System.Windows.Forms.Label();
			this.lWebLink = new System.Windows.Forms.LinkLabel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// btCopyInfo
			// 
			resources.ApplyResources(this.btCopyInfo, "btCopyInfo");
			this.btCopyInfo.Name = "btCopyInfo";
			this.btCopyInfo.UseVisualStyleBackColor = true;
			this.btCopyInfo.Click += new System.EventHandler(this.btCopyInfo_Click);
			// 
			// btHelp
			// 
			resources.ApplyResources(this.btHelp, "btHelp");
			this.btHelp.Name = "btHelp";
			this.btHelp.UseVisualStyleBackColor = true;
			this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
			// 
			// btOk
			// 
			resources.ApplyResources(this.btOk, "btOk");
			this.btOk.Name = "btOk";
			this.btOk.UseVisualStyleBackColor = true;
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// lbComponents
			// 
			resources.ApplyResources(this.lbComponents, "lbComponents");
			this.lbComponents.FormattingEnabled = true;
			this.lbComponents.Name = "lbComponents";
			this.lbComponents.SelectionMode = System.Windows.Forms.SelectionMode.None;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cmbCategories
			// 
			resources.ApplyResources(this.cmbCategories, "cmbCategories");
			this.cmbCategories.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCategories.FormattingEnabled = true;
			this.cmbCategories.Name = "cmbCategories";
			this.cmbCategories.SelectedIndexChanged += new System.EventHandler(this.cmbCategories_SelectedIndexChanged);
			// 
			// pbLogo
			// 
			resources.ApplyResources(this.pbLogo, "pbLogo");
			this.pbLogo.Name = "pbLogo";
			this.pbLogo.TabStop = false;
			// 
			// lAppName
			// 
			resources.ApplyResources(this.lAppName, "lAppName");
			this.lAppName.Name = "lAppName";
			// 
			// lVersion
			// 
			resources.ApplyResources(this.lVersion, "lVersion");
			this.lVersion.Name = "lVersion";
			// 
			// lCopyright
			// 
			resources.ApplyResources(this.lCopyright, "lCopyright");
			this.lCopyright.Name = "lCopyright";
			// 
			// lWebLink
			// 
			resources.ApplyResources(this.lWebLink, "lWebLink");
			this.lWebLink.Name = "lWebLink";
			this.lWebLink.TabStop = true;
			this.lWebLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lWebLink_LinkClicked);
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.lWebLink);
			this.groupBox1.Controls.Add(this.lCopyright);
			this.groupBox1.Controls.Add(this.lVersion);
			this.groupBox1.Controls.Add(this.lAppName);
			this.groupBox1.Controls.Add(this.pbLogo);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// AboutDialog
			// 
			this.AcceptButton = this.btOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.cmbCategories);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbComponents);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.btHelp);
			this.Controls.Add(this.btCopyInfo);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDialog";
			this.ShowIcon = false;
			((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Stays empty until a category is selected, so before that the help button finds no
		/// platform and does nothing.
		/// </summary>
		string _selected = "";
		/// <summary>
		/// If two platforms report the same category, the later platform in the array wins here,
		/// while the combo box lists the name twice.
		/// </summary>
		Dictionary<string, IPlatformInfo> _cat2platform = new Dictionary<string,IPlatformInfo>();


		#region Construction/Destruction
		public AboutDialog(IPlatformInfo[] Platforms)
		{
			_platforms = Platforms;
			InitializeComponent();

			// Both calls write to controls, so they must come after InitializeComponent.
			PatchDialogText();

			InitTargetSelector();
		}
		#endregion

		void PatchDialogText()
		{
			lVersion.Text = ResourceUtil.FormatResourceString("About_VersionX_Format_Text", GlobalValues.ProductVersion);
		}

		void InitTargetSelector()
		{
			try
			{
				// An exception while reading categories is swallowed, and the combo box keeps
				// whatever was added before the failure.
				foreach (IPlatformInfo platform in _platforms)
				{
					string[] cats = platform.AboutInfo.AboutToolCategories;
					foreach (string cat in cats)
					{
						cmbCategories.Items.Add(cat);
						_cat2platform[cat] = platform;
					}
				}
				if (cmbCategories.Items.Count > 0)
				{
					// Setting SelectedIndex raises SelectedIndexChanged, which fills the component
					// list for the first category.
					cmbCategories.SelectedIndex = 0;
				}
			}
			catch (Exception)
			{
			}
		}


		void FillinComponentList(string category)
		{
			try
			{
				lbComponents.Items.Clear();
				bool hasItems = false;
				// The indexer throws for an unknown category, and the catch below then leaves the
				// list cleared without the placeholder line.
				IPlatformInfo iplatform = _cat2platform[category];
				if (iplatform != null)
				{
					IAboutToolInfo[] tools = iplatform.AboutInfo.GetAboutToolList(category);
					if (tools != null)
					{
						foreach (IAboutToolInfo tool in tools)
						{
							lbComponents.Items.Add(tool.Text);
							hasItems = true;
						}
					}
				}
				// A platform with no tools, or one returning a null tool list, shows a single
				// placeholder line from the resources.
				if (!hasItems)
				{
					lbComponents.Items.Add(ResourceUtil.GetString("About_ToolsNotInstalledError"));
				}
			}
			catch (Exception)
			{
			}
		}


		#region Controls

		private void lWebLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The link's own text is handed to the shell as the target to open.
			System.Diagnostics.Process.Start(lWebLink.Text);
		}

		private void cmbCategories_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			_selected = cmbCategories.Text;
			FillinComponentList(_selected);
		}

		private void btCopyInfo_Click(object sender, System.EventArgs e)
		{
			// The result is the name, the version and a blank line, then one CRLF-terminated line
			// per list entry. The entries are all strings because only strings are added to the
			// list.
			string info = lAppName.Text + "\r\n" + lVersion.Text + "\r\n\r\n";
			foreach ( string item in lbComponents.Items)
			{
				info += item + "\r\n";
			}
			Clipboard.Clear();
			Clipboard.SetText(info);
		}

		private void btOk_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void btHelp_Click(object sender, System.EventArgs e)
		{
			IPlatformInfo psp;
			if (!_cat2platform.TryGetValue(_selected, out psp) || psp == null)
			{
				return;
			}

			string helpfile = psp.AboutInfo.HelpFileName;
			// The help file is looked for in a "help" folder under the install directory, so a
			// file "a.chm" resolves to <install dir>\help\a.chm.
			string helpDir = Path.Combine(GlobalValues.VsiInstallDir, "help");
			string helpurl = Path.Combine(helpDir, helpfile);
			try
			{
				// The using block disposes only the Process object after launch, not the program
				// the shell opened.
				using (Process po = new Process())
				{
                    po.StartInfo.FileName = helpurl;
                    po.StartInfo.UseShellExecute = true;
					// When no new process is started, an exception is thrown so the same error
					// message box is shown.
					if (!po.Start())
					{
						throw (new Exception());
					}
				}
			}
			catch (Exception ee)
			{
				string msg = ResourceUtil.FormatResourceString("VSI_FailedToOpenFilePathX_Format_Error", helpurl);
				// The error message gets the exception text appended after a blank line, when
				// there is any.
				if (!string.IsNullOrEmpty(ee.Message))
				{
					msg += "\n\n" + ee.Message;
				}
				MessageBox.Show(msg);
			}
		}
	}
	#endregion
}
