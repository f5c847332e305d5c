/*
 * Final page of a restore. On load it fills its labels from resources, writes the restore report
 * to a log file beside the solution, and shows that file's path as a link. It leaves Finish as the
 * only button and hides the restore page that opened it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AddSNCConfig_GUI.Source.Forms;

namespace AddSNCConfig_GUI.Source.Utilities
{
  /// <summary>
  /// Last page of a restore: says the solution is back as it was and writes the restore log
  /// beside the solution, as ConversionCompleteFrm does for a conversion.
  /// </summary>
  public sealed class RevertionCompletedFrm : WizardTemplateFrm
  {
    /// <summary>
    /// The restore page that opened this one. It is hidden once this page has loaded.
    /// </summary>
    private RevertSolutionFrm PreviousForm;
    private string strSolutionFilePath;
    /// <summary>
    /// Report lines from the restore, written to the log in this order.
    /// </summary>
    private ArrayList ArrProgressDetails = new ArrayList();
    private Label lblSubtitle;
    private Label lblSummary;
    private Label lblSummary2;
    private LinkLabel lnklblLogLink;

    public RevertionCompletedFrm(string strSolution, ArrayList ArrRevertReport, RevertSolutionFrm PreviousFrm)
    {
      if (PreviousFrm != null)
        PreviousForm = PreviousFrm;

      InitializeComponent();

      strSolutionFilePath = strSolution;
      ArrProgressDetails = ArrRevertReport;
    }

    private void InitializeComponent()
    {
      this.lblSubtitle = new Label();
      this.lblSummary = new Label();
      this.lblSummary2 = new Label();
      this.lnklblLogLink = new LinkLabel();
      this.SuspendLayout();
      this.lblSubtitle.AutoSize = true;
      this.lblSubtitle.BackColor = Color.Transparent;
      this.lblSubtitle.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      this.lblSubtitle.Location = new Point(179, 110);
      this.lblSubtitle.Name = "lblSubtitle";
      this.lblSummary.BackColor = Color.Transparent;
      this.lblSummary.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.lblSummary.Location = new Point(180, 158);
      this.lblSummary.Name = "lblSummary";
      this.lblSummary.Size = new Size(502, 50);
      this.lblSummary2.BackColor = Color.Transparent;
      this.lblSummary2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.lblSummary2.Location = new Point(180, 268);
      this.lblSummary2.Name = "lblSummary2";
      this.lblSummary2.Size = new Size(502, 50);
      this.lnklblLogLink.BackColor = Color.Transparent;
      this.lnklblLogLink.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.lnklblLogLink.Location = new Point(180, 322);
      this.lnklblLogLink.Name = "lnklblLogLink";
      this.lnklblLogLink.Size = new Size(329, 65);
      this.lnklblLogLink.TabStop = true;
      this.lnklblLogLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnklblLogLink_LinkClicked);
      this.ClientSize = new Size(692, 516);
      this.Controls.Add(this.lblSubtitle);
      this.Controls.Add(this.lblSummary);
      this.Controls.Add(this.lblSummary2);
      this.Controls.Add(this.lnklblLogLink);
      this.Name = "RevertionCompletedFrm";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Load += new EventHandler(this.RevertionCompletedFrm_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private void RevertionCompletedFrm_Load(object sender, EventArgs e)
    {
      lblSubtitle.Text = Properties.Resources.RevertionCompleteSubtitle;
      lblSummary.Text = Properties.Resources.RevertionCompleteText1;
      lblSummary2.Text = Properties.Resources.RevertionCompleteText2;
      SetFormTitle(Properties.Resources.RevertionCompleteTitle);
      // The log is written on load, so the file exists before the link showing its path can be
      // clicked.
      lnklblLogLink.Text = CreateLogFile();
      // Cancel becomes Finish and is the only button left. It ends the wizard through
      // btnCancel_Click.
      RenameButtonCtrl(WizardPushButtons.Cancel, Properties.Resources.FinishButtonCaption);
      HideButtonControl(WizardPushButtons.Next);
      HideButtonControl(WizardPushButtons.Previous);

      CenterToParent();
      this.Visible = true;
      this.Focus();
      PreviousForm.Hide();
    }

    private string CreateLogFile()
    {
      // Example: C:\Work\Game.sln gives C:\Work\Game_restore_log.txt. An existing log of that name
      // is overwritten.
      string strLogFile = Path.Combine(Path.GetDirectoryName(strSolutionFilePath), Path.GetFileNameWithoutExtension(strSolutionFilePath) + "_restore_log.txt");

      StreamWriter writer = new StreamWriter(strLogFile);
      foreach (string strLine in ArrProgressDetails)
      {
        // Each entry ends with CRLF, whatever the platform.
        writer.Write(strLine + "\r\n");
      }
      writer.Close();
      return strLogFile;
    }

    protected override void btnCancel_Click(object sender, EventArgs e)
    {
      bEndWizard = true;

      Application.Exit();
      // With bEndWizard set and this page still modal, the base Dispose queues the page rather
      // than disposing it while its loop runs.
      this.Dispose();
    }

    private void lnklblLogLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The link text is the log's full path. Starting it hands the file to whatever program the
      // shell associates with it.
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(((LinkLabel)sender).Text));
    }
  }
}
