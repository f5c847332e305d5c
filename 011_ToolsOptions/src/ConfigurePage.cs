/*
 * Shows two check boxes for one debugger target and keeps them as 0/1 registry values under a
 * per-target subkey "Target Info\<target>". Subclasses choose the target by passing its name to
 * the constructor. When the host calls OnAfterCreated, SetupDialog reads both values and sets the
 * boxes, and OnOK writes them back to the current user's hive. The second box can only be changed
 * while the first is checked, both on load and whenever the first changes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ToolsOptions
{
	/// <summary>
	/// Options page for the per-target debugger settings.
	/// </summary>
	public class ConfigurePage : System.Windows.Forms.UserControl, EnvDTE.IDTToolsOptionsPage
	{
		private System.Windows.Forms.CheckBox cbUseV2;
		private System.Windows.Forms.CheckBox cbDisableBps;
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set once by the constructor and used to build the subkey, so a page built with "PSP"
		/// reads and writes under "...\Target Info\PSP".
		/// </summary>
		private string target;

		public ConfigurePage(string Target)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			target = Target;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
            System.Resources.ResourceManager resources
                = new System.Resources.ResourceManager(typeof(ConfigurePage));
            this.cbUseV2 = new System.Windows.Forms.CheckBox();
            this.cbDisableBps = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // cbUseV2
            // 
            this.cbUseV2.AccessibleDescription = ((string)(resources.GetObject("cbUseV2.AccessibleDescription")));
            this.cbUseV2.AccessibleName = ((string)(resources.GetObject("cbUseV2.AccessibleName")));
            this.cbUseV2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cbUseV2.Anchor")));
            this.cbUseV2.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("cbUseV2.Appearance")));
            this.cbUseV2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbUseV2.BackgroundImage")));
            this.cbUseV2.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cbUseV2.CheckAlign")));
            this.cbUseV2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cbUseV2.Dock")));
            this.cbUseV2.Enabled = ((bool)(resources.GetObject("cbUseV2.Enabled")));
            this.cbUseV2.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cbUseV2.FlatStyle")));
            this.cbUseV2.Font = ((System.Drawing.Font)(resources.GetObject("cbUseV2.Font")));
            this.cbUseV2.Image = ((System.Drawing.Image)(resources.GetObject("cbUseV2.Image")));
            this.cbUseV2.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cbUseV2.ImageAlign")));
            this.cbUseV2.ImageIndex = ((int)(resources.GetObject("cbUseV2.ImageIndex")));
            this.cbUseV2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cbUseV2.ImeMode")));
            this.cbUseV2.Location = ((System.Drawing.Point)(resources.GetObject("cbUseV2.Location")));
            this.cbUseV2.Name = "cbUseV2";
            this.cbUseV2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cbUseV2.RightToLeft")));
            this.cbUseV2.Size = ((System.Drawing.Size)(resources.GetObject("cbUseV2.Size")));
            this.cbUseV2.TabIndex = ((int)(resources.GetObject("cbUseV2.TabIndex")));
            this.cbUseV2.Text = resources.GetString("cbUseV2.Text");
            this.cbUseV2.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cbUseV2.TextAlign")));
            this.cbUseV2.Visible = ((bool)(resources.GetObject("cbUseV2.Visible")));
            this.cbUseV2.CheckedChanged += new System.EventHandler(this.cbUseV2_CheckedChanged);
            // 
            // cbDisableBps
            // 
            this.cbDisableBps.AccessibleDescription = ((string)(resources.GetObject("cbDisableBps.AccessibleDescription")));
            this.cbDisableBps.AccessibleName = ((string)(resources.GetObject("cbDisableBps.AccessibleName")));
            this.cbDisableBps.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cbDisableBps.Anchor")));
            this.cbDisableBps.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("cbDisableBps.Appearance")));
            this.cbDisableBps.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbDisableBps.BackgroundImage")));
            this.cbDisableBps.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cbDisableBps.CheckAlign")));
            this.cbDisableBps.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cbDisableBps.Dock")));
            this.cbDisableBps.Enabled = ((bool)(resources.GetObject("cbDisableBps.Enabled")));
            this.cbDisableBps.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cbDisableBps.FlatStyle")));
            this.cbDisableBps.Font = ((System.Drawing.Font)(resources.GetObject("cbDisableBps.Font")));
            this.cbDisableBps.Image = ((System.Drawing.Image)(resources.GetObject("cbDisableBps.Image")));
            this.cbDisableBps.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cbDisableBps.ImageAlign")));
            this.cbDisableBps.ImageIndex = ((int)(resources.GetObject("cbDisableBps.ImageIndex")));
            this.cbDisableBps.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cbDisableBps.ImeMode")));
            this.cbDisableBps.Location = ((System.Drawing.Point)(resources.GetObject("cbDisableBps.Location")));
            this.cbDisableBps.Name = "cbDisableBps";
            this.cbDisableBps.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cbDisableBps.RightToLeft")));
            this.cbDisableBps.Size = ((System.Drawing.Size)(resources.GetObject("cbDisableBps.Size")));
            this.cbDisableBps.TabIndex = ((int)(resources.GetObject("cbDisableBps.TabIndex")));
            this.cbDisableBps.Text = resources.GetString("cbDisableBps.Text");
            this.cbDisableBps.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cbDisableBps.TextAlign")));
            this.cbDisableBps.Visible = ((bool)(resources.GetObject("cbDisableBps.Visible")));
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = ((string)(resources.GetObject("groupBox1.AccessibleDescription")));
            this.groupBox1.AccessibleName = ((string)(resources.GetObject("groupBox1.AccessibleName")));
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("groupBox1.Anchor")));
            this.groupBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("groupBox1.BackgroundImage")));
            this.groupBox1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("groupBox1.Dock")));
            this.groupBox1.Enabled = ((bool)(resources.GetObject("groupBox1.Enabled")));
            this.groupBox1.Font = ((System.Drawing.Font)(resources.GetObject("groupBox1.Font")));
            this.groupBox1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("groupBox1.ImeMode")));
            this.groupBox1.Location = ((System.Drawing.Point)(resources.GetObject("groupBox1.Location")));
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("groupBox1.RightToLeft")));
            this.groupBox1.Size = ((System.Drawing.Size)(resources.GetObject("groupBox1.Size")));
            this.groupBox1.TabIndex = ((int)(resources.GetObject("groupBox1.TabIndex")));
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = resources.GetString("groupBox1.Text");
            this.groupBox1.Visible = ((bool)(resources.GetObject("groupBox1.Visible")));
            // 
            // ConfigurePage
            // 
            this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
            this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.cbDisableBps);
            this.Controls.Add(this.cbUseV2);
            this.Controls.Add(this.groupBox1);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "ConfigurePage";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.ResumeLayout(false);

		}
		#endregion

		protected void SetupDialog()
		{
			bool use_v2 = false;
			bool ds_bps = false;

			// The value is turned into text and then parsed, so a nonzero number stored as either
			// a DWORD or a string means checked, and a missing value keeps the default of false.
			object oname = GetVsiSetting("Use V2 Debugger",  "Target Info\\" + target);

			if(oname != null)
			{
				if(System.Convert.ToInt32(oname.ToString()) != 0)
				{
					use_v2 = true;
				}
			}

			oname = GetVsiSetting("Disable V2 Debugger BPs",  "Target Info\\" + target);

			if(oname != null)
			{
				if(System.Convert.ToInt32(oname.ToString()) != 0)
				{
					ds_bps = true;
				}
			}

			cbUseV2.Checked = use_v2;
			cbDisableBps.Checked = ds_bps;
            // The second box is disabled when the first is off, matching what
            // cbUseV2_CheckedChanged does after load.
            cbDisableBps.Enabled = use_v2;
		}

		public void OnHelp()
		{

		}

		public void OnOK()
		{
			// Both values are written to the current user only, so from then on they hide any
			// machine-wide value of the same name.
			SetVsiSetting("Use V2 Debugger",
				cbUseV2.Checked ? 1 : 0,
				"Target Info\\" + target);

			SetVsiSetting("Disable V2 Debugger BPs",
				cbDisableBps.Checked ? 1 : 0,
				"Target Info\\" + target);
		}

		public void GetProperties(ref object PropertiesObject)
		{

		}

		public void OnCancel()
		{

		}

		/// <summary>
		/// Loading waits until this call rather than running in the constructor, which has already
		/// stored target by now.
		/// </summary>
		public void OnAfterCreated(EnvDTE.DTE DTEObject)
		{
			SetupDialog();
		}

		private void cbUseV2_CheckedChanged(object sender, System.EventArgs e)
		{
            cbDisableBps.Enabled = cbUseV2.Checked;
		}

		protected object GetVsiSetting(string Name)
		{
			return GetVsiSetting(Name, "");
		}

		protected object GetVsiSetting(string Name, string SubKey)
		{
			// An empty SubKey means the root settings key, and "Target Info\PSP" becomes "\Target
			// Info\PSP" appended to it.
			string fullSubKey = (SubKey.Length > 0) ? ("\\" + SubKey) : "";
			RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET" + fullSubKey);

			if(key != null)
			{
				// Any value found for the user wins, even 0; the machine key is only consulted
				// when the user key or value is absent.
				object obj = key.GetValue(Name);
				key.Close();

				if(obj != null)
				{
					return obj;
				}
			}

			// get system value (when no user overrides)

			key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET" + fullSubKey);

			if(key != null)
				using(key)
					return key.GetValue(Name);
			else
				return null;
		}

		protected void SetVsiSetting(string Name, object Value)
		{
			SetVsiSetting(Name, Value, "");
		}

		protected void SetVsiSetting(string Name, object Value, string SubKey)
		{
			string fullSubKey = (SubKey.Length > 0) ? ("\\" + SubKey) : "";
			// The key is opened writable; CreateSubKey makes it and any missing parent keys when
			// it does not exist yet.
			RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET" + fullSubKey, true);

			if(key == null)
				key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET" + fullSubKey);

			if(key != null)
				using(key)
					key.SetValue(Name, Value);
		}
	}
}
