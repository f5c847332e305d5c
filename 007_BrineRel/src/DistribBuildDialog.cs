/*
 * Provides an options page for distributed builds, hosted through the EnvDTE Tools/Options page
 * interface. The host calls OnAfterCreated, which creates and rescales the controls once and then
 * loads saved values through UpdateDlgFromSaved. OnOK writes the values back with SaveDlgSettings
 * and then reloads them, so the page shows normalized values. Which controls are editable depends
 * on which of the two distribution systems DistributedBuild reports as installed. With neither
 * installed, every combo box, text box and check box is disabled. OnHelp, OnCancel and
 * GetProperties do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace BrineRel
{
	public class DistribBuildDialog : UserControl, EnvDTE.IDTToolsOptionsPage
	{
		#region Items
		/// <summary>
		/// Set on the first OnAfterCreated, so any later call only reloads the settings.
		/// </summary>
		private bool _init = false;
		#endregion

		#region EnvDTE.IDTToolsOptionsPage Members

		public void OnHelp()
		{
		}

		public void OnOK()
		{ 
			SaveDlgSettings();
			// Reloading shows what a later read will return: a stored count above the limit shows
			// as the limit, and a removed count shows the default.
			UpdateDlgFromSaved();
		}

		private void SaveDlgSettings()
		{
			GlobalSettings.SetVsiSetting(GlobalSettings.ID.AlwaysBuildDistrib, this.cbAlwaysDistrib.Checked);
			// The default is converted to text and parsed, so this setting's default must be an
			// integer.
			int defaultVal = int.Parse(GlobalSettings.GetVsiSettingDefault(GlobalSettings.ID.MaxDistribBuildProjs).ToString());
			if (this.tbMaxDistribProjs.Text != defaultVal.ToString()) // save only if different from default
			{
				// Non-numeric text keeps the earlier value. Range clamping happens only when the page
				// is reloaded.
				int maxProjs;
				if (int.TryParse(this.tbMaxDistribProjs.Text, out maxProjs))
					GlobalSettings.SetVsiSetting(GlobalSettings.ID.MaxDistribBuildProjs, maxProjs);
			}
			else
			{
				// Entering exactly the default removes the stored value, so later reads fall back
				// to the default.
				GlobalSettings.RemoveVsiSetting(GlobalSettings.ID.MaxDistribBuildProjs);
			}
			// The combo box index is stored directly as the enum value, so item order must match
			// DistributedBuild.Type. An unselected box would store -1.
			DistributedBuild.Type type = (DistributedBuild.Type)this.cbxDistribPref.SelectedIndex;
			GlobalSettings.SetVsiSetting(GlobalSettings.ID.DistribSystemPref, (int)type);
			// Surrounding quotes are stripped. The path is checked after expanding IDE-style
			// environment variables but is stored in its unexpanded form.
			string profilePath = this.tbProfileXmlPath.Text.Trim('"');
			if (File.Exists(Helper.EvalForVsStyleEnvVars(profilePath)))
			{
				GlobalSettings.SetVsiSetting(GlobalSettings.ID.XgeProfilePath, profilePath);
			}
			else
			{
				// An invalid path keeps the earlier stored path, and OnOK still completes after
				// the message.
				MessageBox.Show(string.Format("Invalid path: \"{0}\"", profilePath));
			}
		}

		public void GetProperties( ref object PropertiesObject )
		{
		}

		public void OnCancel()
		{
		}

		public void OnAfterCreated(EnvDTE.DTE DTEObject)
		{
			if (!_init)
			{
				InitializeComponent();
				// InitializeComponent sets AutoScaleMode to None, so this manual rescale is the
				// only adjustment for the system font.
				SetAndScaleForVsFont();
				_init = true;
			}

			UpdateDlgFromSaved();
		}

		private void SetAndScaleForVsFont()
		{
			Font vsFont = System.Drawing.SystemFonts.MessageBoxFont;
			Control control = (Control)this;
			SetFontAndScale(ref control, ref vsFont);
			// Only direct children are handled here, and each gets the new font and is scaled by
			// its own font-size ratio.
			for (int i = 0; i < Controls.Count; ++i)
			{
				Control childControl = (Control)Controls[i];
				SetFontAndScale(ref childControl, ref vsFont);
			}
		}

		private void SetFontAndScale(ref Control control, ref Font font)
		{
			// For example, a 9 pt target font over an 8.25 pt current font gives about 1.09, so a
			// control 100 pixels wide becomes about 109.
			float scale = font.Size / control.Font.Size;
			control.Font = font;
			control.Scale(new SizeF(scale, scale));
		}

		/// <summary>
		/// The walk is depth-first and yields descendants before their parent; a group box yields
		/// its check box first and then itself.
		/// </summary>
		public static IEnumerable<Control> GetControls(Control form)
		{
			foreach (Control childControl in form.Controls)
			{
				foreach (Control grandChild in GetControls(childControl))
					yield return grandChild;

				yield return childControl;
			}
		}

		private void DisableSettingControls()
		{
			IEnumerable<Control> lc = GetControls(this);
			foreach (Control con in lc)
			{
				// The exact type is compared, so labels, group boxes and subclasses of these types
				// stay enabled.
				if (  (con.GetType() == typeof(ComboBox))
					||(con.GetType() == typeof(TextBox))
					||(con.GetType() == typeof(CheckBox)))
				{
					con.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Update the dialog with saved settings
		/// </summary>
		private void UpdateDlgFromSaved()
		{
			//defaults
			bool sn         = DistributedBuild.IsSnDbsV2Installed;
			bool incredi    = DistributedBuild.IsIncrediBuildInstalled;
			// The stored value is turned into text and parsed, so it must print as "True" or
			// "False".
			bool alwaysDist = bool.Parse(GlobalSettings.GetVsiSettingOrDefaultValue(GlobalSettings.ID.AlwaysBuildDistrib).ToString());
			this.cbAlwaysDistrib.Checked = alwaysDist;

			int maxProjDist = (int)GlobalSettings.GetVsiSettingOrDefaultValue(GlobalSettings.ID.MaxDistribBuildProjs);
			// The count is clamped to 1..ParallelProjectsLimit, so 0 or a negative value shows as
			// 1 and anything above the limit shows as the limit.
			maxProjDist = (maxProjDist < 1) ? 1 : Math.Min(maxProjDist, GlobalValues.ParallelProjectsLimit);
			this.tbMaxDistribProjs.Text = maxProjDist.ToString();

			// If both S&N and Xoreax installed, make choice active.
			// If neither installed, remove choice
			DistributedBuild.Type type;
			// With only the first system installed, the choice is fixed at index 0 and the profile
			// path box is disabled as well.
			if ( sn && !incredi ) // only SN: remove choice
			{
				this.cbxDistribPref.SelectedIndex = 0;
				this.cbxDistribPref.Enabled = false;
				this.tbProfileXmlPath.Enabled = false;
			}
			else if ( !sn && incredi != false ) // only Xoreax: remove choice
			{
				// With only the second system installed, the choice is fixed at index 1 but the
				// profile path stays editable.
				this.cbxDistribPref.SelectedIndex = 1;
				this.cbxDistribPref.Enabled = false;
			}
			else if ( sn ) // both: pick saved
			{
				// With both installed, the saved preference picks the item, and any saved type
				// other than the one for index 1 selects index 0.
				if (incredi)
				{
					type = (DistributedBuild.Type)GlobalSettings.GetVsiSettingOrDefaultValue(GlobalSettings.ID.DistribSystemPref);
					this.cbxDistribPref.SelectedIndex = ( type == DistributedBuild.Type.XGE ) ? 1 : 0;
				}
			}

			// The saved profile path is shown even when its box is disabled.
			string xgeProfilePath = GlobalSettings.GetVsiSettingOrDefaultValue(GlobalSettings.ID.XgeProfilePath).ToString();
			this.tbProfileXmlPath.Text = xgeProfilePath;

			// Neither installed, disable all setting controls
			if (!sn && !incredi) DisableSettingControls();
		}
		#endregion

		#region Control

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox cbAlwaysDistrib;
		private System.Windows.Forms.TextBox tbMaxDistribProjs;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbxDistribPref;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbProfileXmlPath;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DistribBuildDialog));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cbAlwaysDistrib = new System.Windows.Forms.CheckBox();
			this.tbMaxDistribProjs = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cbxDistribPref = new System.Windows.Forms.ComboBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tbProfileXmlPath = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.cbAlwaysDistrib);
			this.groupBox1.Controls.Add(this.tbMaxDistribProjs);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.cbxDistribPref);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// cbAlwaysDistrib
			// 
			resources.ApplyResources(this.cbAlwaysDistrib, "cbAlwaysDistrib");
			this.cbAlwaysDistrib.Name = "cbAlwaysDistrib";
			this.cbAlwaysDistrib.UseVisualStyleBackColor = true;
			// 
			// tbMaxDistribProjs
			// 
			resources.ApplyResources(this.tbMaxDistribProjs, "tbMaxDistribProjs");
			this.tbMaxDistribProjs.Name = "tbMaxDistribProjs";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// cbxDistribPref
			// 
			this.cbxDistribPref.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDistribPref.FormattingEnabled = true;
			this.cbxDistribPref.Items.AddRange(new object[] {
            resources.GetString("cbxDistribPref.Items"),
            resources.GetString("cbxDistribPref.Items1")});
			resources.ApplyResources(this.cbxDistribPref, "cbxDistribPref");
			this.cbxDistribPref.Name = "cbxDistribPref";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this.tbProfileXmlPath);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// tbProfileXmlPath
			// 
			resources.ApplyResources(this.tbProfileXmlPath, "tbProfileXmlPath");
			this.tbProfileXmlPath.Name = "tbProfileXmlPath";
			// 
			// DistribBuildDialog
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox3);
			resources.ApplyResources(this, "$this");
			this.Name = "DistribBuildDialog";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

	}
}
