/*
 * Build options page that turns its controls into registry values and back. Verbosity and
 * cache-hit reporting are each stored as a level of 0, 1 or 2, made from a main box and a
 * dependent box. Assembler output is stored as 0 or 1, the distribution choice as one of two
 * strings picked by combo index, and a profile path as text. OnAfterCreated runs SetupDialog,
 * which reads each value with the user's entry taking precedence over the machine's, and OnOK
 * writes to the current user. The profile path is saved only when it differs from a default built
 * from an environment variable.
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
	/// Options page for the build settings.
	/// </summary>
	public class MakeSettingsPage : System.Windows.Forms.UserControl, EnvDTE.IDTToolsOptionsPage
	{
		private System.Windows.Forms.CheckBox cbVerbose;
		private System.Windows.Forms.CheckBox cbAssembler;
		private System.Windows.Forms.CheckBox cbCacheHits;
		private System.Windows.Forms.CheckBox cbCacheHitsExtra;
		private System.Windows.Forms.CheckBox cbMoreVerbose;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ComboBox cbxDistrib;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.TextBox tbProfileXmlPath;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private DTE dte;

		public MakeSettingsPage()
		{
			InitializeComponent();
		}

		protected void SetupDialog()
		{
			int VerboseBuild = 0;
			bool AssemblerOutput = false;
			int DbsCacheHits = 0;

			object oname;

			oname = GetVsiSetting("VerboseBuild");

			// The value is unboxed straight to int, so it is expected as a DWORD, which is how
			// OnOK writes it.
			if(oname != null)
				VerboseBuild = (int)oname;

			oname = GetVsiSetting("AssemblerOutput");

			if(oname != null)
			{
				if(System.Convert.ToInt32(oname.ToString()) != 0)
				{
					AssemblerOutput = true;
				}
			}

			oname = GetVsiSetting("DbsCacheHits");

			if(oname != null)
				DbsCacheHits = (int)oname;

			// Level mapping: 0 leaves both boxes unchecked, 1 checks only the main box, and 2
			// checks both; 3 would check only the main box.
			cbVerbose.Checked = (VerboseBuild > 0) ? true : false;
			cbMoreVerbose.Checked = (VerboseBuild == 2) ? true : false;
			cbAssembler.Checked = AssemblerOutput;
			cbCacheHits.Checked = (DbsCacheHits > 0) ? true : false;
			cbCacheHitsExtra.Checked = (DbsCacheHits == 2) ? true : false;

			// The extra cache-hit box can be changed only while the main cache-hit box is checked,
			// as in cbCacheHits_CheckedChanged.
			cbCacheHitsExtra.Enabled = cbCacheHits.Checked;

			string DistPref = "";

			object o = GetVsiSetting("Distrib Pref");

			if(o != null)
				DistPref = (string)o;

			// Only an exact match of the one string selects index 1; a missing value or any other
			// text selects index 0.
			cbxDistrib.SelectedIndex = (DistPref == "IncrediBuild") ? 1 : 0;

			// --- XGE Profile ---

			string xgeProfilePath = "";

			o = GetVsiSetting("XgeProfilePath");

			// A stored path wins; otherwise the box shows the default, which is empty when the
			// environment variable is unset.
			if(o != null)
				xgeProfilePath = (string)o;
			else
				xgeProfilePath = GetDefaultXgeProfilePath();

			tbProfileXmlPath.Text = xgeProfilePath;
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
            System.ComponentModel.ComponentResourceManager resources 
                = new System.ComponentModel.ComponentResourceManager(typeof(MakeSettingsPage));
            this.cbVerbose = new System.Windows.Forms.CheckBox();
            this.cbAssembler = new System.Windows.Forms.CheckBox();
            this.cbCacheHits = new System.Windows.Forms.CheckBox();
            this.cbCacheHitsExtra = new System.Windows.Forms.CheckBox();
            this.cbMoreVerbose = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cbxDistrib = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tbProfileXmlPath = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbVerbose
            // 
            this.cbVerbose.AccessibleDescription = null;
            this.cbVerbose.AccessibleName = null;
            resources.ApplyResources(this.cbVerbose, "cbVerbose");
            this.cbVerbose.BackgroundImage = null;
            this.cbVerbose.Font = null;
            this.cbVerbose.Name = "cbVerbose";
            this.cbVerbose.CheckedChanged += new System.EventHandler(this.cbVerbose_CheckedChanged);
            // 
            // cbAssembler
            // 
            this.cbAssembler.AccessibleDescription = null;
            this.cbAssembler.AccessibleName = null;
            resources.ApplyResources(this.cbAssembler, "cbAssembler");
            this.cbAssembler.BackgroundImage = null;
            this.cbAssembler.Font = null;
            this.cbAssembler.Name = "cbAssembler";
            // 
            // cbCacheHits
            // 
            this.cbCacheHits.AccessibleDescription = null;
            this.cbCacheHits.AccessibleName = null;
            resources.ApplyResources(this.cbCacheHits, "cbCacheHits");
            this.cbCacheHits.BackgroundImage = null;
            this.cbCacheHits.Font = null;
            this.cbCacheHits.Name = "cbCacheHits";
            this.cbCacheHits.CheckedChanged += new System.EventHandler(this.cbCacheHits_CheckedChanged);
            // 
            // cbCacheHitsExtra
            // 
            this.cbCacheHitsExtra.AccessibleDescription = null;
            this.cbCacheHitsExtra.AccessibleName = null;
            resources.ApplyResources(this.cbCacheHitsExtra, "cbCacheHitsExtra");
            this.cbCacheHitsExtra.BackgroundImage = null;
            this.cbCacheHitsExtra.Font = null;
            this.cbCacheHitsExtra.Name = "cbCacheHitsExtra";
            // 
            // cbMoreVerbose
            // 
            this.cbMoreVerbose.AccessibleDescription = null;
            this.cbMoreVerbose.AccessibleName = null;
            resources.ApplyResources(this.cbMoreVerbose, "cbMoreVerbose");
            this.cbMoreVerbose.BackgroundImage = null;
            this.cbMoreVerbose.Font = null;
            this.cbMoreVerbose.Name = "cbMoreVerbose";
            // 
            // groupBox2
            // 
            this.groupBox2.AccessibleDescription = null;
            this.groupBox2.AccessibleName = null;
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.BackgroundImage = null;
            this.groupBox2.Controls.Add(this.cbxDistrib);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.cbVerbose);
            this.groupBox2.Controls.Add(this.cbAssembler);
            this.groupBox2.Font = null;
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // cbxDistrib
            // 
            this.cbxDistrib.AccessibleDescription = null;
            this.cbxDistrib.AccessibleName = null;
            resources.ApplyResources(this.cbxDistrib, "cbxDistrib");
            this.cbxDistrib.BackgroundImage = null;
            this.cbxDistrib.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxDistrib.Font = null;
            this.cbxDistrib.FormattingEnabled = true;
            this.cbxDistrib.Items.AddRange(new object[] {
                        resources.GetString("cbxDistrib.Items"),
                        resources.GetString("cbxDistrib.Items1")});
            this.cbxDistrib.Name = "cbxDistrib";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.cbCacheHits);
            this.groupBox1.Controls.Add(this.cbCacheHitsExtra);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.AccessibleDescription = null;
            this.groupBox3.AccessibleName = null;
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.BackgroundImage = null;
            this.groupBox3.Controls.Add(this.tbProfileXmlPath);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Font = null;
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // tbProfileXmlPath
            // 
            this.tbProfileXmlPath.AccessibleDescription = null;
            this.tbProfileXmlPath.AccessibleName = null;
            resources.ApplyResources(this.tbProfileXmlPath, "tbProfileXmlPath");
            this.tbProfileXmlPath.BackgroundImage = null;
            this.tbProfileXmlPath.Font = null;
            this.tbProfileXmlPath.Name = "tbProfileXmlPath";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // MakeSettingsPage
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.cbMoreVerbose);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Font = null;
            this.Name = "MakeSettingsPage";
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

		public void OnHelp()
		{

		}

		public void OnOK()
		{
			int VerboseBuild = 0;

			// This is the inverse of the load mapping: the dependent box counts only when the main
			// box is checked, so main off with more-verbose on saves 0.
			if(cbVerbose.Checked)
				VerboseBuild = cbMoreVerbose.Checked ? 2 : 1;

			SetVsiSetting("VerboseBuild", VerboseBuild);
			SetVsiSetting("AssemblerOutput", cbAssembler.Checked ? 1 : 0);

			int DbsCacheHits = 0;

			if(cbCacheHits.Checked)
				DbsCacheHits = cbCacheHitsExtra.Checked ? 2 : 1;

			SetVsiSetting("DbsCacheHits", DbsCacheHits);

			// Index 1 saves the string that SetupDialog maps back to index 1; any other index,
			// including -1 for no selection, saves the other string.
			string DistPref = (cbxDistrib.SelectedIndex == 1) ? "IncrediBuild" : "SN-DBS";
			SetVsiSetting("Distrib Pref", DistPref);

			string xgeProfilePath = tbProfileXmlPath.Text;

			// The default path is not stored, so it keeps following the environment variable. A
			// previously stored path is removed when the text matches the default.
			if(xgeProfilePath != GetDefaultXgeProfilePath())
				SetVsiSetting("XgeProfilePath", xgeProfilePath);
			else
			{
				// Only the user's value is removed, so a machine-wide XgeProfilePath would apply
				// on the next load; passing false makes the delete quiet when the value is absent.
				using(RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET", true))
				{
					if(key != null)
						key.DeleteValue("XgeProfilePath", false);
				}
			}
		}

		public void GetProperties(ref object PropertiesObject)
		{

		}

		public void OnCancel()
		{

		}

		public void OnAfterCreated(EnvDTE.DTE DTEObject)
		{
			dte = DTEObject;
			SetupDialog();
		}

		/// <summary>
		/// Keeps the extra cache-hit box usable only while its main box is checked.
		/// </summary>
		private void cbCacheHits_CheckedChanged(object sender, System.EventArgs e)
		{
			cbCacheHitsExtra.Enabled = cbCacheHits.Checked;
		}

		/// <summary>
		/// Same rule for the more-verbose box and the verbose box.
		/// </summary>
		private void cbVerbose_CheckedChanged(object sender, System.EventArgs e)
		{
			cbMoreVerbose.Enabled = cbVerbose.Checked;
		}

		protected object GetVsiSetting(string Name)
		{
			// User value first, including 0; the machine key is read only when the user has none.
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
			// The key is opened writable, and CreateSubKey makes it and any missing parent keys if
			// needed.
			RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET", true);

			if(key == null)
				key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET");

			if(key != null)
				using(key)
					key.SetValue(Name, Value);
		}

		/// <summary>
		/// With BELRAVEL_ROOT_DIR set to C:\sdk this gives C:\sdk\Common\VSI\incredibuild.xml. It
		/// returns an empty string when the variable is unset or empty.
		/// </summary>
		protected string GetDefaultXgeProfilePath()
		{
			string scert_root_dir = System.Environment.GetEnvironmentVariable("BELRAVEL_ROOT_DIR");

			if(string.IsNullOrEmpty(scert_root_dir))
			{
				return "";
			}

			return scert_root_dir + @"\Common\VSI\incredibuild.xml";
		}
	}
}
