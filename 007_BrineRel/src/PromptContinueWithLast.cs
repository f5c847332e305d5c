/*
 * Modal Yes/No dialog with a question icon and a "don't show again" check box, which the caller
 * reads after the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrineRel {
public class PromptContinueWithLast : Form
{
  
  private Icon icon = SystemIcons.Question;
  
  public PromptContinueWithLast()
  {
    InitializeComponent();
  }
  public bool DontShowAgain
  {
    get { return cbAgain.Checked; }
  }
  private void bnYes_Click(object sender, EventArgs e)
  {
    DialogResult = DialogResult.Yes;
    Close();
  }
  private void bnNo_Click(object sender, EventArgs e)
  {
    DialogResult = DialogResult.No;
    Close();
  }

  /// <summary>
  /// The icon is drawn over the bounds of panelicon, a transparent placeholder panel. With no icon,
  /// the method returns before even the base painting.
  /// </summary>
  protected override void OnPaint(PaintEventArgs e)
  {
    if (icon == null)
      return;
    base.OnPaint(e);
    e.Graphics.DrawIcon(icon, new Rectangle(panelicon.Location, panelicon.Size));
  }
  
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
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PromptContinueWithLast));
    this.bnYes = new System.Windows.Forms.Button();
    this.bnNo = new System.Windows.Forms.Button();
    this.cbAgain = new System.Windows.Forms.CheckBox();
    this.label1 = new System.Windows.Forms.Label();
    this.label2 = new System.Windows.Forms.Label();
    this.panelicon = new System.Windows.Forms.Panel();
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
    this.bnNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    resources.ApplyResources(this.bnNo, "bnNo");
    this.bnNo.Name = "bnNo";
    this.bnNo.UseVisualStyleBackColor = true;
    this.bnNo.Click += new System.EventHandler(this.bnNo_Click);
    // 
    // cbAgain
    // 
    resources.ApplyResources(this.cbAgain, "cbAgain");
    this.cbAgain.Name = "cbAgain";
    this.cbAgain.UseVisualStyleBackColor = true;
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
    // panelicon
    // 
    this.panelicon.BackColor = System.Drawing.Color.Transparent;
    resources.ApplyResources(this.panelicon, "panelicon");
    this.panelicon.Name = "panelicon";
    // 
    // PromptContinueWithLast
    // 
    this.AcceptButton = this.bnYes;
    resources.ApplyResources(this, "$this");
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.CancelButton = this.bnNo;
    this.Controls.Add(this.panelicon);
    this.Controls.Add(this.label2);
    this.Controls.Add(this.label1);
    this.Controls.Add(this.cbAgain);
    this.Controls.Add(this.bnNo);
    this.Controls.Add(this.bnYes);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "PromptContinueWithLast";
    this.ShowIcon = false;
    this.ShowInTaskbar = false;
    this.ResumeLayout(false);
    this.PerformLayout();

  }

  #endregion
  
  private Button bnYes;
  private Button bnNo;
  private CheckBox cbAgain;
  private Label label1;
  private Label label2;
  private Panel panelicon;
}
}
