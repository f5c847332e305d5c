/*
 * Page that lets the user either restore the chosen solution from its backups or convert it again.
 * Next opens the matching page modally. Back shows the earlier page in place of this one. The
 * solution path is passed on unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AddSNCConfig_GUI.Source.Forms;

namespace AddSNCConfig_GUI.Source.Utilities
{
  /// <summary>
  /// Wizard page shown when the chosen solution already has backups from a conversion: the user
  /// restores it from them, or converts it again.
  /// </summary>
  public sealed class UserOptions : WizardTemplateFrm
  {
    /// <summary>
    /// Path of the solution chosen on the earlier page, handed to whichever page Next opens.
    /// </summary>
    public string strSolutionfile;

    /// <summary>
    /// Page that opened this one. It is hidden on load and shown again by Back.
    /// </summary>
    private WizardTemplateFrm PreviousForm;
    private Label lblSubtitle;
    private Label lblInstructions;
    private Label lblInstructions2;
    /// <summary>
    /// Restore is checked by default, so pressing Next without choosing restores.
    /// </summary>
    private RadioButton rbRestore;
    private RadioButton rbConvert;

    public UserOptions(WizardTemplateFrm Previous, string strSolutionPath)
    {
      if (Previous != null)
      {
        this.PreviousForm = Previous;
      }
      this.strSolutionfile = strSolutionPath;
      this.InitializeComponent();
    }

    private void InitializeComponent()
    {
      this.lblSubtitle = new Label();
      this.lblInstructions = new Label();
      this.lblInstructions2 = new Label();
      this.rbRestore = new RadioButton();
      this.rbConvert = new RadioButton();
      this.SuspendLayout();
      this.lblSubtitle.AutoSize = true;
      this.lblSubtitle.BackColor = Color.Transparent;
      this.lblSubtitle.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      this.lblSubtitle.Location = new Point(179, 110);
      this.lblSubtitle.Name = "lblSubtitle";
      this.lblInstructions.BackColor = Color.Transparent;
      this.lblInstructions.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.lblInstructions.Location = new Point(180, 150);
      this.lblInstructions.Name = "lblInstructions";
      this.lblInstructions.Size = new Size(502, 45);
      this.rbRestore.BackColor = Color.Transparent;
      this.rbRestore.Checked = true;
      this.rbRestore.Location = new Point(183, 205);
      this.rbRestore.Name = "rbRestore";
      this.rbRestore.Size = new Size(450, 24);
      this.rbRestore.TabIndex = 0;
      this.rbConvert.BackColor = Color.Transparent;
      this.rbConvert.Location = new Point(183, 235);
      this.rbConvert.Name = "rbConvert";
      this.rbConvert.Size = new Size(450, 24);
      this.rbConvert.TabIndex = 1;
      this.lblInstructions2.AutoSize = true;
      this.lblInstructions2.BackColor = Color.Transparent;
      this.lblInstructions2.Location = new Point(180, 418);
      this.lblInstructions2.Name = "lblInstructions2";
      this.ClientSize = new Size(692, 516);
      this.Controls.Add(this.lblSubtitle);
      this.Controls.Add(this.lblInstructions);
      this.Controls.Add(this.rbRestore);
      this.Controls.Add(this.rbConvert);
      this.Controls.Add(this.lblInstructions2);
      this.Name = "UserOptions";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Load += new EventHandler(this.UserOptions_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private void UserOptions_Load(object sender, EventArgs e)
    {
      SetFormTitle(Properties.Resources.UserOptionsTitle);
      lblSubtitle.Text = Properties.Resources.UserOptionsSubtitle;
      lblInstructions.Text = Properties.Resources.UserOptionsText;
      lblInstructions2.Text = Properties.Resources.ClickNextToContinue;
      rbRestore.Text = Properties.Resources.RestoreOptionCaption;
      rbConvert.Text = Properties.Resources.ConvertAgainOptionCaption;
      this.CenterToParent();
      this.Focus();
      this.Visible = true;
      // The earlier page is hidden only after this page is visible, so a wizard window stays on
      // screen throughout.
      this.PreviousForm.Hide();
    }

    protected override void btnNext_Click(object sender, EventArgs e)
    {
      // A new page each time: the restore page disposes itself once it has restored.
      if (rbRestore.Checked)
      {
        new RevertSolutionFrm(this, strSolutionfile).ShowDialog();
      }
      else
      {
        new SelectConfigurationsFrm(this, strSolutionfile).ShowDialog();
      }
      // This runs after the opened page closes, so a Back pressed on that page does not carry over
      // to later steps from here.
      WizardTemplateFrm.bPreviousPressed = false;
    }

    protected override void btnPrevious_Click(object sender, EventArgs e)
    {
      bPreviousPressed = true;
      // Moving the earlier page to this page's position keeps the wizard in the same place on
      // screen when pages swap.
      PreviousForm.Location = this.Location;
      PreviousForm.BringToFront();
      PreviousForm.Show();
      this.Hide();
    }
  }
}
