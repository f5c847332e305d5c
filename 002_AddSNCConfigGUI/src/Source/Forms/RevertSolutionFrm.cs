/*
 * Reverts a solution's projects from their backups as one page of a wizard. Clicking Next reloads
 * the solution through VisStudConverter, and OnProgress collects its progress messages into a
 * list. CheckProjReadOnly then asks the user about read-only project files before
 * Solution.RestoreBackups runs. After a restore, the completion page is shown modally with the
 * same progress list, and this form is disposed. Previous shows the earlier page at this form's
 * location and hides this one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using AddSNCConfig;
using AddSNCConfig_GUI.Source.Utilities;

namespace AddSNCConfig_GUI.Source.Forms
{
  public sealed class RevertSolutionFrm : WizardTemplateFrm
  {
    #region "Members"

    /// <summary>
    /// Holds the progress messages reported by LoadSolution. The list object itself is handed to
    /// the completion page, which is built once, so it is cleared rather than replaced between
    /// clicks.
    /// </summary>
    private ArrayList ArrProgressDetails = new ArrayList();
    private System.ComponentModel.IContainer components;
    private Label lblSubtitle;
    private Label lblInstructions;

    private VisStudSolution Solution;
    private RevertionCompletedFrm NextForm;
    private WizardTemplateFrm PreviousForm;
    private string strSolutionFilePath;

    #endregion

    #region "Constructor"
    /// <summary>
    /// Constructor for the RevertSolution form.
    /// The caller has to specify the previous form and the solution filepath.
    /// </summary>
    public RevertSolutionFrm(WizardTemplateFrm frmPrevious, string strSolutionPath)
    {
      if (frmPrevious != null)
      {
        this.PreviousForm = frmPrevious;
      }
      this.strSolutionFilePath = strSolutionPath;
      this.InitializeComponent();
    }

    public string strSolutionFilepath
    {
      get
      {
        return this.strSolutionFilePath;
      }
      set
      {
        this.strSolutionFilePath = value;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region "EventHandlers"

    private void frmRevertSolution_Load(object sender, EventArgs e)
    {
      SetupFormControls();
      this.CenterToParent();
      this.Focus();
      this.Visible = true;
      this.PreviousForm.Hide();
    }

    private void SetupFormControls()
    {
      SetFormTitle(Properties.Resources.RestoreProjectTitle);
      lblSubtitle.Text = Properties.Resources.RestoreProjectSubtitle;
      lblInstructions.Text = Properties.Resources.ReadyToRestoreText;

      RenameButtonCtrl(WizardTemplateFrm.WizardPushButtons.Next, Properties.Resources.RestoreButtonCaption);      
    }

    protected override void btnNext_Click(object sender, EventArgs e)
    {
      // The solution is reloaded on each click so the project list reflects the file as it is now,
      // and the details of an earlier click are dropped.
      ArrProgressDetails.Clear();
      Solution = VisStudConverter.LoadSolution(this.strSolutionFilePath,
            false, OnProgress);
      // A false result means the user declined to clear the read-only flags, so no backups are
      // restored and this page stays open.
      if (CheckProjReadOnly())
      {
        Solution.RestoreBackups();
        if (NextForm == null)
        {
          NextForm = new RevertionCompletedFrm(this.strSolutionFilePath, ArrProgressDetails, this);
        }
        NextForm.ShowDialog();

        // Runs only once the completion page closes, since ShowDialog blocks until then.
        this.Dispose();
      }

      // This shared static flag on WizardTemplateFrm is reset here whether or not the restore ran.
      // btnPrevious_Click is what sets it.
      WizardTemplateFrm.bPreviousPressed = false;
    }

    /// <summary>
    /// Returns false only when some project file is read-only and the user answers No, and true in
    /// every other case. Project paths that are not read-only are dropped from the list. On Yes,
    /// the read-only flag is cleared only on the remaining paths that also have a
    /// ".before_conversion" backup.
    /// </summary>
    private bool CheckProjReadOnly()
    {
      ArrayList arrProjPaths = new ArrayList();
      FileInfo fileInfo;
      bool bReadOnlyExist = false;

      arrProjPaths = Solution.GetProjPaths();

      for (int i = 0; i < arrProjPaths.Count; i++)
      {
        fileInfo = new FileInfo(arrProjPaths[i].ToString());
        if (!fileInfo.IsReadOnly)
        {
          // Stepping i back re-checks the element that shifted into the removed slot. For [a
          // writable, b read-only], a is removed at 0, i returns to 0, and b is then checked.
          arrProjPaths.RemoveAt(i);
          i--;
        }
        else
        {
          bReadOnlyExist = true;
        }
      }

      if (bReadOnlyExist)
      {
        DialogResult result = MessageBox.Show(null, Properties.Resources.UncheckReadOnlyFilesCaption + "\n\n"
            + Properties.Resources.UncheckReadOnlyCaption,
            Properties.Resources.ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        switch (result.ToString())
        {
          case ("Yes"):
            foreach (string sFile in arrProjPaths)
            {
              if (File.Exists(sFile + ".before_conversion"))
              {
                fileInfo = new FileInfo(sFile);
                fileInfo.IsReadOnly = false;
              }
            }
            break;
          case ("No"):
            return false;

        }
        return true;
      }

      return true;
    }

    private void OnProgress(string description)
    {
      ArrProgressDetails.Add(description);
    }
    #endregion

    #region "Navigation Button Events"
    /// <summary>
    /// Copying Location makes the previous page appear exactly where this one was before this one
    /// hides.
    /// </summary>
    protected override void btnPrevious_Click(object sender, EventArgs e)
    {
      bPreviousPressed = true;
      this.PreviousForm.Location = this.Location;
      this.PreviousForm.BringToFront();
      this.PreviousForm.Show();
      this.Hide();
    }
    #endregion

    #region "Windows Form Designer generated code"
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RevertSolutionFrm));
        this.lblSubtitle = new System.Windows.Forms.Label();
        this.lblInstructions = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // lblSubtitle
        // 
        this.lblSubtitle.AutoSize = true;
        this.lblSubtitle.BackColor = System.Drawing.Color.Transparent;
        this.lblSubtitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblSubtitle.Location = new System.Drawing.Point(179, 110);
        this.lblSubtitle.Name = "lblSubtitle";
        this.lblSubtitle.Size = new System.Drawing.Size(105, 20);
        this.lblSubtitle.TabIndex = 36;
        this.lblSubtitle.Text = "SubtitleText";
        // 
        // lblInstructions
        // 
        this.lblInstructions.BackColor = System.Drawing.Color.Transparent;
        this.lblInstructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblInstructions.Location = new System.Drawing.Point(180, 154);
        this.lblInstructions.Name = "lblInstructions";
        this.lblInstructions.Size = new System.Drawing.Size(404, 83);
        this.lblInstructions.TabIndex = 37;
        this.lblInstructions.Text = "instructions";
        // 
        // RevertSolutionFrm
        // 
        this.ClientSize = new System.Drawing.Size(692, 516);
        this.Controls.Add(this.lblInstructions);
        this.Controls.Add(this.lblSubtitle);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.Name = "RevertSolutionFrm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "frmRevertSolution";
        this.Load += new System.EventHandler(this.frmRevertSolution_Load);
        this.Controls.SetChildIndex(this.lblTitle, 0);
        this.Controls.SetChildIndex(this.lblSubtitle, 0);
        this.Controls.SetChildIndex(this.lblInstructions, 0);
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion

  }
}
