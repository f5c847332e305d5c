/*
 * First wizard page: takes a solution file path, typed or picked with Browse, and routes to the
 * next page. On Next, SolutionPathIsValid checks the path and offers to clear a read-only flag.
 * GetSolutionProjectPaths then loads the solution through VisStudConverter to list its projects,
 * and each project is checked for a ".before_conversion" backup file. If no project has one, the
 * configuration selection page runs modally; otherwise the UserOptions page does. The last browsed
 * file is kept in user settings so Browse starts in its folder next time.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using AddSNCConfig;
using AddSNCConfig_GUI.Source.Utilities;

namespace AddSNCConfig_GUI.Source.Forms
{
  public sealed class SelectSolutionFrm : WizardTemplateFrm
  {
    #region "Private Members"

    /// <summary>
    /// Filled by OnProgress with the messages LoadSolution reports while loading.
    /// </summary>
    private ArrayList ArrProgressDetails = new ArrayList();
    private System.ComponentModel.IContainer components;
    private Label lblInstructions1;
    private Label lblInstuctions2;
    private Button btnBrowse;
    private TextBox txtPath;
    private Label lblSubtitle;

    private WizardTemplateFrm PreviousForm;
    private SelectConfigurationsFrm SNCConvertForm;
    private UserOptions FrmOptions;
    private string strSolutionFilePath;
    private VisStudSolution Solution;

    #endregion

    #region "Constructor"
    public SelectSolutionFrm(WizardTemplateFrm Previous)
    {
      if (Previous != null)
      {
        this.PreviousForm = Previous;
      }
      this.InitializeComponent();
    }
    #endregion

    #region "Methods"

    /// <summary>
    /// Assigns appropriate labels to the controls.
    /// </summary>
    /// 
    private void AssignControlLabels()
    {
      //Title, Menus, Text
      SetFormTitle(Properties.Resources.SelectSolutionTitle);
      lblSubtitle.Text = Properties.Resources.SelectSolutionSubtitle;
      lblInstructions1.Text = Properties.Resources.SpecifySolutionCaption;
      lblInstuctions2.Text = Properties.Resources.ClickNextToContinue;
      btnBrowse.Text = Properties.Resources.BrowseButtonCaption;
    }

    /// <summary>
    /// Returns true for an existing path that is not read-only, or for one whose read-only flag the
    /// user agreed to clear. Before any false result, a warning has been shown or the user has
    /// answered No.
    /// </summary>
    private bool SolutionPathIsValid(string strFilePath)
    {
      if (strFilePath == "")
      {
        MessageBox.Show(null, Properties.Resources.InvalidSolutionError, Properties.Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return false;
      }
      if (File.Exists(strFilePath) == false)
      {
        MessageBox.Show(null, Properties.Resources.FileNotExistsError1 + strFilePath + Properties.Resources.FileNotExistsError2, Properties.Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return false;
      }
      // A bitwise test is used because GetAttributes returns a flag set, so a file marked both
      // ReadOnly and Archive still matches.
      if ((File.GetAttributes(strFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
      {
        DialogResult result = MessageBox.Show(null, Properties.Resources.FileIsReadOnlyError + ": "
          + strFilePath + "\n\n" + Properties.Resources.UncheckReadOnlyCaption
          , Properties.Resources.ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        switch (result.ToString())
        {
          case ("Yes"):
            FileInfo info = new FileInfo(strFilePath);
            info.IsReadOnly = false;
            return true;
          case ("No"):
            return false;
        }
      }
      return true;
    }

    private void OnProgress(string strDescription)
    {
      ArrProgressDetails.Add(strDescription);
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

    private void frmSelectSolution_Load(object sender, EventArgs e)
    {
      AssignControlLabels();
      this.CenterToParent();
      this.Focus();
      this.Visible = true;

      this.PreviousForm.Hide();
    }

    private void btnBrowse_Click(object sender, EventArgs e)
    {
      OpenFileDialog opFileDiaBox = new OpenFileDialog();

      if ((Properties.Settings.Default.LastBrowsedDirectoryPath.Length > 0) && (Properties.Settings.Default.LastBrowsedDirectoryPath != null))
      {
        // The setting holds a file path, not a folder, which is why File.Exists is used on it and
        // the dialog starts in its folder.
        if (File.Exists(Properties.Settings.Default.LastBrowsedDirectoryPath.ToString()))
        {
          opFileDiaBox.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastBrowsedDirectoryPath.ToString());
        }
        else
        {
          opFileDiaBox.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
      }
      else
      {
        opFileDiaBox.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      }

      opFileDiaBox.Title = Properties.Resources.OpenSolutionDialogTitle;
      opFileDiaBox.Filter = Properties.Resources.SolutionFilesFilter + " (*.sln)|*.sln|" + Properties.Resources.AllFilesFilter + " (*.*)|*.*";
      // RestoreDirectory makes the dialog put the process's current directory back when it closes,
      // so browsing does not change what later relative paths resolve against.
      opFileDiaBox.RestoreDirectory = true;
      opFileDiaBox.FilterIndex = 0;

      if (opFileDiaBox.ShowDialog() == DialogResult.OK)
      {
        this.txtPath.Text = opFileDiaBox.FileName;
        Properties.Settings.Default.LastBrowsedDirectoryPath = opFileDiaBox.FileName.ToString();
        Properties.Settings.Default.Save();
      }
    }

    #endregion

    #region "Navigation Button Events"
    /// <summary>
    /// Sets the shared static flag that btnNext_Click clears, then shows the previous page at this
    /// form's location.
    /// </summary>
    protected override void btnPrevious_Click(object sender, EventArgs e)
    {
      bPreviousPressed = true;
      PreviousForm.BringToFront();
      PreviousForm.Location = this.Location;
      PreviousForm.Show();
      this.Hide();
    }

    /// <summary>
    /// Returns an empty list in two cases: when LoadSolution throws an ApplicationException, after
    /// its message is shown, and when the solution lists no projects. In either case btnNext_Click
    /// stops and the user stays on this page to correct the path.
    /// </summary>
    private ArrayList GetSolutionProjectPaths()
    {
      ArrayList arrProjPaths = new ArrayList();

      try
      {
        this.Solution = VisStudConverter.LoadSolution(strSolutionFilePath,
            false, OnProgress);
      }
      catch (ApplicationException ae)
      {
        MessageBox.Show(null, ae.Message.ToString(), Properties.Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return arrProjPaths;
      }

      arrProjPaths = Solution.GetProjPaths();
      return arrProjPaths;
    }

    protected override void btnNext_Click(object sender, EventArgs e)
    {
      Boolean bConvert = false;
      Boolean bRevert = false;

      // The text box is read again on every click, so an edited path replaces the one from an
      // earlier click.
      this.strSolutionFilePath = txtPath.Text;
      if (SolutionPathIsValid(strSolutionFilePath) == false)
      {
        WizardTemplateFrm.bPreviousPressed = false;
        return;
      }

      ArrayList arrProjPaths = new ArrayList();

      arrProjPaths = GetSolutionProjectPaths();

      if (arrProjPaths.Count == 0)
      {
        return;
      }

      // bRevert records that some project has a backup, and bConvert that some project lacks one.
      // Once both are set, no later project can change the outcome, so the loop stops. For A with
      // a backup and B without, both flags are true after B and the loop breaks.
      for (int i = 0; i < arrProjPaths.Count; i++)
      {
        if (File.Exists(arrProjPaths[i] + ".before_conversion"))
        {
          bRevert = true;
        }
        else
        {
          bConvert = true;
        }

        if (bRevert)
        {
          if (bConvert)
          {
            break;
          }
        }
      }

      //Go to the corresponding form depending on the circumstances
      if (bConvert && !bRevert)
      {
        // Reached only when no project has a backup; a mix, or every project backed up, goes to
        // UserOptions instead. A fresh conversion page is built each time and disposed once its
        // modal dialog closes.
        this.SNCConvertForm = new SelectConfigurationsFrm(this, this.strSolutionFilePath);
        this.SNCConvertForm.ShowDialog();
        this.SNCConvertForm.Dispose();
      }
      else
      {
        // UserOptions is created once and reused. Its solution path is set again on each visit,
        // because the text box may hold a different path than when the page was built.
        if (FrmOptions == null)
        {
          FrmOptions = new UserOptions(this, strSolutionFilePath);
        }
        FrmOptions.strSolutionfile = strSolutionFilePath;
        FrmOptions.ShowDialog();

      }

      // Runs only after the next page's modal dialog has returned.
      WizardTemplateFrm.bPreviousPressed = false;
    }
    #endregion

    #region "Windows Form Designer generated code"
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectSolutionFrm));
        this.lblInstructions1 = new System.Windows.Forms.Label();
        this.lblInstuctions2 = new System.Windows.Forms.Label();
        this.btnBrowse = new System.Windows.Forms.Button();
        this.txtPath = new System.Windows.Forms.TextBox();
        this.lblSubtitle = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // lblInstructions1
        // 
        resources.ApplyResources(this.lblInstructions1, "lblInstructions1");
        this.lblInstructions1.BackColor = System.Drawing.Color.Transparent;
        this.lblInstructions1.Name = "lblInstructions1";
        // 
        // lblInstuctions2
        // 
        resources.ApplyResources(this.lblInstuctions2, "lblInstuctions2");
        this.lblInstuctions2.BackColor = System.Drawing.Color.Transparent;
        this.lblInstuctions2.Name = "lblInstuctions2";
        // 
        // btnBrowse
        // 
        resources.ApplyResources(this.btnBrowse, "btnBrowse");
        this.btnBrowse.Name = "btnBrowse";
        this.btnBrowse.UseVisualStyleBackColor = true;
        this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
        // 
        // txtPath
        // 
        resources.ApplyResources(this.txtPath, "txtPath");
        this.txtPath.Name = "txtPath";
        // 
        // lblSubtitle
        // 
        resources.ApplyResources(this.lblSubtitle, "lblSubtitle");
        this.lblSubtitle.BackColor = System.Drawing.Color.Transparent;
        this.lblSubtitle.Name = "lblSubtitle";
        // 
        // SelectSolutionFrm
        // 
        this.BackgroundImage = global::AddSNCConfig_GUI.Properties.Resources.NewWizardBackImage;
        resources.ApplyResources(this, "$this");
        this.Controls.Add(this.lblSubtitle);
        this.Controls.Add(this.txtPath);
        this.Controls.Add(this.btnBrowse);
        this.Controls.Add(this.lblInstuctions2);
        this.Controls.Add(this.lblInstructions1);
        this.Name = "SelectSolutionFrm";
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.Load += new System.EventHandler(this.frmSelectSolution_Load);
        this.Controls.SetChildIndex(this.lblTitle, 0);
        this.Controls.SetChildIndex(this.lblInstructions1, 0);
        this.Controls.SetChildIndex(this.lblInstuctions2, 0);
        this.Controls.SetChildIndex(this.btnBrowse, 0);
        this.Controls.SetChildIndex(this.txtPath, 0);
        this.Controls.SetChildIndex(this.lblSubtitle, 0);
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion
  }
}
