/*
 * Provides an options page with one check box, stored under TtyToOutputWindow. OnAfterCreated
 * creates and rescales the controls once and then loads the saved value. OnOK saves the check box
 * and then reloads it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrineRel
{
	public class GeneralDialog : UserControl, EnvDTE.IDTToolsOptionsPage
	{
		#region Items
		/// <summary>
		/// Set on the first OnAfterCreated, so any later call only reloads the setting.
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
			UpdateDlgFromSaved();
		}

		private void SaveDlgSettings()
		{
			GlobalSettings.SetVsiSetting(GlobalSettings.ID.TtyToOutputWindow, this.cbTtyOutputWin.Checked);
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
				SetAndScaleForVsFont();
				_init = true;
			}

			UpdateDlgFromSaved();
		}
		
		private void SetAndScaleForVsFont()
		{
			Font vsFont     = System.Drawing.SystemFonts.MessageBoxFont;
			Control control = (Control)this;
			SetFontAndScale(ref control, ref vsFont);
			for (int i = 0; i < Controls.Count; ++i)
			{
				Control childControl = (Control)Controls[i];
				SetFontAndScale(ref childControl, ref vsFont);
			}
		}

		private void SetFontAndScale(ref Control control, ref Font font)
		{
			// The ratio is the target size over the current size; 9 pt over 8.25 pt scales each
			// dimension by about 1.09.
			float scale = font.Size / control.Font.Size;
			control.Font = font;
			control.Scale(new SizeF(scale, scale));
		}

		/// <summary>
		/// The walk is depth-first and yields children before their parent.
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

		/// <summary>
		/// Update the dialog with saved settings
		/// </summary>
		private void UpdateDlgFromSaved()
		{
			// The stored value is turned into text and parsed, so it must print as "True" or
			// "False".
			bool outputTty = bool.Parse(GlobalSettings.GetVsiSettingOrDefaultValue(GlobalSettings.ID.TtyToOutputWindow).ToString());
			this.cbTtyOutputWin.Checked = outputTty;
		}
		#endregion

		#region Control

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox cbTtyOutputWin;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralDialog));
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cbTtyOutputWin = new System.Windows.Forms.CheckBox();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.cbTtyOutputWin);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// cbTtyOutputWin
			// 
			resources.ApplyResources(this.cbTtyOutputWin, "cbTtyOutputWin");
			this.cbTtyOutputWin.Name = "cbTtyOutputWin";
			this.cbTtyOutputWin.UseVisualStyleBackColor = true;
			// 
			// GeneralDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox2);
			this.Name = "GeneralDialog";
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

	}
}
