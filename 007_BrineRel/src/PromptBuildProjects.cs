/*
 * Modal Yes/No/Cancel dialog that lists out-of-date items. The caller reads its check boxes after
 * it closes to learn whether to distribute the build and whether to show the prompt again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrineRel
{
public class PromptBuildProjects : Form
{
  public PromptBuildProjects(Array dirty, bool selectDistrib, bool enableDistrib)
  {
    InitializeComponent();

    tbOutOfDate.Font = SystemFonts.MenuFont;
    try
    {
      if (dirty != null)
      {
        // Each entry is indented three spaces. A non-string entry makes the cast throw, and the
        // catch then skips assigning the lines.
        string[] arr = new string[Math.Min(dirty.Length, MaxDisplayItems)];
        // Only the first MaxDisplayItems names are shown.
        for (int j = 0; j < arr.Length; ++j) // limit by x
          arr[j] = "   " + (string)dirty.GetValue(j);
        tbOutOfDate.Lines = arr;
      }
    }
    catch (Exception) {}
    // Covers a null or empty list as well as a fill that failed.
    if (tbOutOfDate.Text.Length == 0)
      tbOutOfDate.Text = "<error>";
    cbDistrib.Checked = selectDistrib;
    // When disabled, the box keeps the preselected state, and DistributeBuild still returns that
    // state.
    cbDistrib.Enabled = enableDistrib;
  }

  public bool DontShowAgain { get { return cbAgain.Checked; } }
  public bool DistributeBuild { get { return cbDistrib.Checked; } }

  private void bnYes_Click(object sender, EventArgs e) { DialogResult = DialogResult.Yes; Close(); }
  private void bnNo_Click(object sender, EventArgs e) { DialogResult = DialogResult.No; Close(); }
  private void bnCancel_Click(object sender, EventArgs e) { DialogResult = DialogResult.Cancel; Close(); }
  
  public static int MaxDisplayItems { get { return 10; } }

  #region InitializeForm
  private IContainer components = null;
  protected override void Dispose(bool disposing)
  {
    if (disposing && (components != null))
      components.Dispose();
    base.Dispose(disposing);
  } 
  private void InitializeComponent()
  {
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PromptBuildProjects));
    this.bnYes = new System.Windows.Forms.Button();
    this.bnNo = new System.Windows.Forms.Button();
    this.bnCancel = new System.Windows.Forms.Button();
    this.label1 = new System.Windows.Forms.Label();
    this.label2 = new System.Windows.Forms.Label();
    this.cbAgain = new System.Windows.Forms.CheckBox();
    this.tbOutOfDate = new System.Windows.Forms.TextBox();
    this.cbDistrib = new System.Windows.Forms.CheckBox();
    this.SuspendLayout();
    // 
    // bnYes
    // 
    resources.ApplyResources(this.bnYes, "bnYes");
    this.bnYes.Name = "bnYes";
    this.bnYes.UseVisualStyleBackColor = true;
    this.bnYes.Click += new System.EventHandler(this.bnYes_Click);
    // 
    // bnNo
    // 
    resources.ApplyResources(this.bnNo, "bnNo");
    this.bnNo.Name = "bnNo";
    this.bnNo.UseVisualStyleBackColor = true;
    this.bnNo.Click += new System.EventHandler(this.bnNo_Click);
    // 
    // bnCancel
    // 
    resources.ApplyResources(this.bnCancel, "bnCancel");
    this.bnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    this.bnCancel.Name = "bnCancel";
    this.bnCancel.UseVisualStyleBackColor = true;
    this.bnCancel.Click += new System.EventHandler(this.bnCancel_Click);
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
    // cbAgain
    // 
    resources.ApplyResources(this.cbAgain, "cbAgain");
    this.cbAgain.Name = "cbAgain";
    this.cbAgain.UseVisualStyleBackColor = true;
    // 
    // tbOutOfDate
    // 
    resources.ApplyResources(this.tbOutOfDate, "tbOutOfDate");
    this.tbOutOfDate.Name = "tbOutOfDate";
    this.tbOutOfDate.ReadOnly = true;
    this.tbOutOfDate.TabStop = false;
    // 
    // cbDistrib
    // 
    resources.ApplyResources(this.cbDistrib, "cbDistrib");
    this.cbDistrib.Name = "cbDistrib";
    this.cbDistrib.UseVisualStyleBackColor = true;
    // 
    // PromptBuildProjects
    // 
    this.AcceptButton = this.bnYes;
    resources.ApplyResources(this, "$this");
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.CancelButton = this.bnCancel;
    this.Controls.Add(this.cbDistrib);
    this.Controls.Add(this.tbOutOfDate);
    this.Controls.Add(this.cbAgain);
    this.Controls.Add(this.label2);
    this.Controls.Add(this.label1);
    this.Controls.Add(this.bnCancel);
    this.Controls.Add(this.bnNo);
    this.Controls.Add(this.bnYes);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "PromptBuildProjects";
    this.ShowIcon = false;
    this.ShowInTaskbar = false;
    this.ResumeLayout(false);
    this.PerformLayout();

  }
  #endregion
  private Button bnYes;
  private Button bnNo;
  private Button bnCancel;
  private Label label1;
  private Label label2;
  private CheckBox cbAgain;
  private TextBox tbOutOfDate;
  private CheckBox cbDistrib;
}
}
