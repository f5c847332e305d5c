/*
 * Options page with two check boxes, each kept as a 0/1 value directly under the root settings key
 * with no subkey. OnAfterCreated calls SetupDialog, which reads each value with the current user's
 * entry taking precedence over the machine's. OnOK writes both boxes back to the current user.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using EnvDTE;

namespace ToolsOptions
{
	/// <summary>
	/// Options page for the general settings.
	/// </summary>
	public class GeneralPage : System.Windows.Forms.UserControl, EnvDTE.IDTToolsOptionsPage
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox cbRebuildTBar;
		private System.Windows.Forms.CheckBox cbTtyOutputWin;
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GeneralPage()
		{
			InitializeComponent();
		}

		protected void SetupDialog()
		{
			object oname;

			oname = GetVsiSetting("RebuildToolBar");

			// Once a nonzero value is found, the box is shown checked and disabled, so it cannot
			// be cleared here and OnOK saves 1 again.
			if(oname != null && System.Convert.ToInt32(oname.ToString()) != 0)
			{
				cbRebuildTBar.Enabled = false;
				cbRebuildTBar.Checked = true;
			}
			else
			{
				cbRebuildTBar.Enabled = true;
				cbRebuildTBar.Checked = false;
			}

			oname = GetVsiSetting("TTY Output Window");

			// A missing value or 0 leaves the box unchecked; any other number checks it.
			if(oname != null && System.Convert.ToInt32(oname.ToString()) != 0)
			{
				cbTtyOutputWin.Checked = true;
			}
			else
			{
				cbTtyOutputWin.Checked = false;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralPage));
            this.cbRebuildTBar = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbTtyOutputWin = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // cbRebuildTBar
            // 
            this.cbRebuildTBar.AccessibleDescription = null;
            this.cbRebuildTBar.AccessibleName = null;
            resources.ApplyResources(this.cbRebuildTBar, "cbRebuildTBar");
            this.cbRebuildTBar.BackgroundImage = null;
            this.cbRebuildTBar.Font = null;
            this.cbRebuildTBar.Name = "cbRebuildTBar";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // cbTtyOutputWin
            // 
            this.cbTtyOutputWin.AccessibleDescription = null;
            this.cbTtyOutputWin.AccessibleName = null;
            resources.ApplyResources(this.cbTtyOutputWin, "cbTtyOutputWin");
            this.cbTtyOutputWin.BackgroundImage = null;
            this.cbTtyOutputWin.Font = null;
            this.cbTtyOutputWin.Name = "cbTtyOutputWin";
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // GeneralPage
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.cbTtyOutputWin);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbRebuildTBar);
            this.Controls.Add(this.groupBox1);
            this.Font = null;
            this.Name = "GeneralPage";
            this.ResumeLayout(false);
        }
		#endregion

		public void OnHelp()
		{

		}

		public void OnOK()
		{
			// Checked saves 1 and unchecked saves 0, both to the current user's key.
			if(cbRebuildTBar.Checked)
			{
				SetVsiSetting("RebuildToolBar", 1);
			}
			else
			{
				SetVsiSetting("RebuildToolBar", 0);
			}

			SetVsiSetting("TTY Output Window", cbTtyOutputWin.Checked ? 1 : 0);
		}

		public void GetProperties(ref object PropertiesObject)
		{

		}

		public void OnCancel()
		{

		}

		public void OnAfterCreated(EnvDTE.DTE DTEObject)
		{
			SetupDialog();
		}

		protected object GetVsiSetting(string Name)
		{
			// A user value of any content, including 0, hides the machine value of the same name.
			RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET");

			if(key != null)
			{
				object obj = key.GetValue(Name);
				key.Close();

				if(obj != null)
				{
					return obj;
				}
			}

			// get system value (when no user overrides)

			key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET");

			// Returns null when neither hive has the key or the value.
			if(key != null)
				using(key)
					return key.GetValue(Name);
			else
				return null;
		}

		/// <summary>
		/// Writes go only to the current user's key, creating it if missing.
		/// </summary>
		protected void SetVsiSetting(string Name, object Value)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET", true);

			if(key == null)
				key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET");

			if(key != null)
				using(key)
					key.SetValue(Name, Value);
		}
	}
}
