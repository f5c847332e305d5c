/*
 * Wizard page that loads the chosen solution and lists every PS3 GCC configuration of every
 * project as a checked row, with a select-all box kept in step with the rows. Progress messages
 * from loading are collected into ArrProgressDetails and handed on to the next page. On Next it
 * marks the chosen projects and the solution for saving, offers to clear the read-only flag on
 * chosen project files, copies the remove-old-configs choice and each row's checked state into the
 * solution's configurations, and opens ConversionOptionsFrm modally. A row is tied back to its
 * configuration by project name and configuration name text, and its Name holds the project file
 * path.
 */
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AddSNCConfig;

namespace AddSNCConfig_GUI.Source.Forms
{
    //---------------------------------------------------------------------------------
    public partial class SelectConfigurationsFrm : WizardTemplateFrm
    {
        #region ================[ VARIABLES ]==================================================

        //---------------------------------------------------------------------------------
        private WizardTemplateFrm PreviousForm = null;
        /// <summary>
        /// Created on the first successful Next and reused afterwards, so going back and forward
        /// again keeps the options page and its state.
        /// </summary>
        private ConversionOptionsFrm NextForm = null;
        private string strSolutionFilePath;

        //---------------------------------------------------------------------------------
        private VisStudSolution Solution;

        //---------------------------------------------------------------------------------
        // Conversion types of individual projects
        private enum ProjectConversionType
        {
            None,
            Debug_Only,
            Release_Only,
            FullSNC
        }

        /// <summary>
        /// Filled through OnProgress while the solution loads, then passed to the options page.
        /// </summary>
        private ArrayList ArrProgressDetails = new ArrayList();

        #endregion=============================================================================

        #region ================[ PROPERTIES ]==================================================

        //---------------------------------------------------------------------------------
        public string strSolutionPath
        {
            get { return strSolutionFilePath; }
            set { strSolutionFilePath = value; }
        }

        #endregion=============================================================================

        #region ================[ INITIALIZING ]================================================

        //---------------------------------------------------------------------------------
        public SelectConfigurationsFrm(WizardTemplateFrm Previous, string strSolutionPath)
        {
            // Stays null when no previous page is given; Load and Previous both call into it.
            if (Previous != null)
                PreviousForm = Previous;

            strSolutionFilePath = strSolutionPath;

            // The list itself is filled in Load, not here, so the solution path must be set before
            // the form is shown.
            InitializeComponent();
        }

        //---------------------------------------------------------------------------------
        private void frmSelectConfigurations_Load(object sender, EventArgs e)
        {
            AssignControlLabels();

            CenterToParent();
            this.Focus();
            this.Visible = true;
            PreviousForm.Hide();

            // An empty list means the solution had no PS3 GCC configurations; the user is only
            // warned and the page stays open.
            if (lstvConfig.Items.Count == 0)
                MessageBox.Show(null, Properties.Resources.NoGccConfigsFound, Properties.Resources.ApplicationTitle,
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        //---------------------------------------------------------------------------------
        private void AssignControlLabels()
        {
            lstvConfig.Columns[0].Text = Properties.Resources.ConvertColumnHeader;
            lstvConfig.Columns[1].Text = Properties.Resources.ProjectColumnHeader;
            lstvConfig.Columns[2].Text = Properties.Resources.ConfigurationColumnHeader;
            // Clearing first keeps rows from doubling if the labels and list are assigned again.
            lstvConfig.Items.Clear();

            SetFormTitle(Properties.Resources.SelectConfigurationsTitle);
            lblSubtitle.Text = Properties.Resources.SelectConversionOptionsSubtitle;
            lblInstructions1.Text = Properties.Resources.SelectConfigurationsInstructions1;
            lblInstructions2.Text = Properties.Resources.SelectConfigurationsInstructions2;
            chkSelectAllConfigs.Text = Properties.Resources.SelectAll;
            chkRemoveOldSncConfigs.Text = Properties.Resources.RemoveOldSncConfigs;

            PopulateListWithSlnData();
        }

        //---------------------------------------------------------------------------------
        private void PopulateListWithSlnData()
        {
            // The loader reports progress through OnProgress, so its messages end up in
            // ArrProgressDetails.
            Solution = VisStudConverter.LoadSolution(strSolutionFilePath, false, OnProgress);

            // add configs for each project
            foreach (VisStudProject proj in Solution.Projects)
            {
                foreach (VisStudConfigurations conf in proj.Configs)
                {
                    if (conf.IsPS3GCCConfig())
                    {
                        // Sub-item 0 stays empty for the checkbox column; sub-items 1 and 2 are
                        // the texts SetupSelectedConfigurations later matches on.
                        ListViewItem lvi = lstvConfig.Items.Add(new ListViewItem(new String[] { "", proj.Name, conf.Name }));
                        // Rows start checked, so by default every GCC configuration is converted.
                        lvi.Checked = true;
                        // The project file path becomes the row key used for saving and read-only
                        // checks.
                        lvi.Name = proj.FileName;
                    }
                }
            }
        }

        //---------------------------------------------------------------------------------
        private void OnProgress(string strDescription)
        {
            ArrProgressDetails.Add(strDescription);
        }

        #endregion=============================================================================

        #region ================[ HANDLER ]==================================================

        //---------------------------------------------------------------------------------
        private bool SetupSelectedConfigurations()
        {
            // Stays true until a checked row matches a configuration, so an empty list or all rows
            // unchecked gives false.
            bool bOneConfigunchecked = true;
            StringCollection scProjectNames = new StringCollection();

            // check which projects are selected for conversion
            foreach (ListViewItem lvi in lstvConfig.Items)
            {
                foreach (VisStudProject proj in Solution.Projects)
                {
                    foreach (VisStudConfigurations conf in proj.Configs)
                    {
                        // A row ("", "Engine", "PS3 Debug") sets doConversion on Engine's PS3
                        // Debug GCC config to the row's checked state; configurations not listed
                        // keep their previous doConversion.
                        if(conf.IsPS3GCCConfig() && proj.Name == lvi.SubItems[1].Text && conf.Name == lvi.SubItems[2].Text)
                        {
                            conf.doConversion = lvi.Checked;

                            if (lvi.Checked)
                                bOneConfigunchecked = false;
                        }
                    }
                }
            }

            if (bOneConfigunchecked)
                return false;

            return true;
        }

        //---------------------------------------------------------------------------------
        private ArrayList GetUserSelectedProjects()
        {
            // get user selected projects
            ArrayList userSelectedProjects = new ArrayList();

            foreach (ListViewItem lvi in lstvConfig.Items)
            {
                // The Contains check keeps each project path once: if Engine has both a Debug and
                // a Release row checked, its path is added a single time.
                if (lvi.Checked && !userSelectedProjects.Contains(lvi.Name))
                    userSelectedProjects.Add(lvi.Name.ToString());
            }
            return userSelectedProjects;
        }


        //---------------------------------------------------------------------------------
        private void UncheckReadOnlyProjects(ArrayList Projects)
        {
            foreach (string proj in Projects)
            {
                FileInfo projFile = new FileInfo(proj);

                // Missing files are skipped; existing ones lose their read-only attribute.
                if(projFile.Exists)
                    projFile.IsReadOnly = false;
            }
        }

        //---------------------------------------------------------------------------------
        private void GetReadOnlyProjects(ArrayList Projects)
        {
            // Filters the list in place down to files that are read-only or do not exist. Remove
            // takes the first equal entry, which is entry i because paths are unique, and i--
            // revisits the index that now holds the next entry. Example: [A writable, B read-only]
            // removes A at i=0, i goes back to 0, B is checked and kept.
            for (int i = 0; i != Projects.Count; i++)
            {
                FileInfo projFile = new FileInfo(Projects[i].ToString());
                if (projFile.Exists)
                {
                    if (!projFile.IsReadOnly)
                    {
                        Projects.Remove(Projects[i].ToString());
                        i--;
                    }
                }
            }
        }

        //---------------------------------------------------------------------------------
        private bool CheckProjReadOnly()
        {
            ArrayList solProjects = new ArrayList();
            ArrayList projectLib = new ArrayList();
            ArrayList projects = new ArrayList();
            ArrayList readOnlyProjects = new ArrayList();
            // get all projects
            solProjects = Solution.GetProjPaths();

            // store project names in array
            foreach (string proj in solProjects)
            {
                // Collects project names without extension from the solution's project paths.
                projectLib.Add(Path.GetFileNameWithoutExtension(proj));
            }

            // check which projects are selected for conversion, checking for IsReadOnly flag later
            foreach (ListViewItem lvi in lstvConfig.Items)
            {
                // Only checked rows are tested for a read-only project file.
                if (lvi.Checked)
                {
                    FileInfo projFile = new FileInfo(lvi.Name.ToString());
                    if (projFile.IsReadOnly)
                        readOnlyProjects.Add(lvi.Name);
                }
            }
            // check if selected projects are read only

            if (readOnlyProjects.Count > 0)
            {
                DialogResult result = MessageBox.Show(null, Properties.Resources.UncheckReadOnlyFilesCaption + "\n\n" + Properties.Resources.UncheckReadOnlyCaption,
                               Properties.Resources.ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

                // The enum value's name is compared; "Yes" clears the flag on every listed file
                // and returns true, anything else returns false. With no read-only file the method
                // returns true without asking.
                switch (result.ToString())
                {
                    case "Yes":

                        foreach (string readOnlyProj in readOnlyProjects)
                        {
                            FileInfo projFile = new FileInfo(readOnlyProj);
                            projFile.IsReadOnly = false;
                        }
                        return true;
                    default:
                        return false;
                }
            }
            return true;
        }

        #endregion=============================================================================

        #region ================[ EVENT HANDLER ]===============================================

        //---------------------------------------------------------------------------------
        protected override void btnNext_Click(object sender, EventArgs e)
        {
            // get user selected projects
            ArrayList userSelectedProjects = new ArrayList();
            // Deduplicated paths of projects with at least one checked row.
            userSelectedProjects = GetUserSelectedProjects();

            // loop through the user selected projects and make sure to not undo their unsaved modifications
            foreach (VisStudProject proj in Solution.Projects)
            {
                foreach (string projPath in userSelectedProjects)
                {
                    // Paths are compared as exact strings, so the row Name must match the
                    // project's FileName exactly.
                    if (proj.FileName.ToString() == projPath.ToString())
                        proj.SaveChanges = true;
                }
            }

            // After this call only read-only or missing files remain, so the prompt appears only
            // when something needs its flag cleared.
            GetReadOnlyProjects(userSelectedProjects);

            if (userSelectedProjects.Count > 0)
            {
                DialogResult result = MessageBox.Show(null, Properties.Resources.UncheckReadOnlyFilesCaption + "\n\n" + Properties.Resources.UncheckReadOnlyCaption,
                   Properties.Resources.ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

                // Yes clears the flags and goes on; No leaves the page open, with the SaveChanges
                // flags already set above still in place.
                switch (result.ToString())
                {
                    case "Yes":
                        UncheckReadOnlyProjects(userSelectedProjects);
                        break;
                    case "No":
                        return;
                }
            }
            
            // remove old configurations?
            Solution.removeOldSncConfigs = chkRemoveOldSncConfigs.Checked;

            // setup the selected configurations
            if (!SetupSelectedConfigurations())
            {
                // Nothing checked matched a configuration, so there is nothing to convert and the
                // page stays open.
                MessageBox.Show(null, Properties.Resources.InvalidConfigurationSelectionError, Properties.Resources.ApplicationTitle,
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            Solution.SaveChanges = true;

            // The options page gets the same solution object, path and progress list this page
            // built.
            if (NextForm == null)
                NextForm = new ConversionOptionsFrm(this, Solution, strSolutionFilePath, ArrProgressDetails);

            // ShowDialog blocks until the options page closes; only then is bPreviousPressed
            // cleared.
            NextForm.ShowDialog();

            bPreviousPressed = false;
        }

        //---------------------------------------------------------------------------------
        protected override void btnPrevious_Click(object sender, EventArgs e)
        {
            // The previous page is moved to this window's location so the wizard appears to stay
            // in place; this page is hidden, not disposed, so its list survives.
            bPreviousPressed = true;

            PreviousForm.Location = this.Location;
            PreviousForm.BringToFront();
            PreviousForm.Focus();
            PreviousForm.Show();
            this.Hide();
        }

        //---------------------------------------------------------------------------------
        private void chkRemoveOldSncConfigs_CheckedChanged(object sender, EventArgs e)
        {
            // Only turning the option on asks for confirmation; turning it off is silent.
            if (!chkRemoveOldSncConfigs.Checked)
                return;

            // Answering No unchecks the box, which raises this handler again but it returns at
            // once because the box is now unchecked.
            if (MessageBox.Show(null, Properties.Resources.AskRemoveSncConfigs, Properties.Resources.ApplicationTitle,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                chkRemoveOldSncConfigs.Checked = false;
        }

        //---------------------------------------------------------------------------------
        private void lstvConfig_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            ListView lstx = (ListView)sender;

            // Any single unchecked row clears select-all.
            if (!e.Item.Checked)
            {
                chkSelectAllConfigs.Checked = false;
                return;
            }

            // Select-all is set only once every row is checked.
            foreach (ListViewItem lvi in lstx.Items)
            {
                if (!lvi.Checked)
                    return;
            }

            chkSelectAllConfigs.Checked = true;
        }

        //---------------------------------------------------------------------------------
        private void chkSelectAllConfigs_Click(object sender, EventArgs e)
        {
            // Click runs after the checkbox has toggled itself, so Checked is already the new
            // state. Setting each row raises ItemChecked, which also updates this checkbox; when
            // checking all, only the last row finds every row checked and sets it.
            if (chkSelectAllConfigs.Checked)
            {
                foreach (ListViewItem lvi in lstvConfig.Items)
                {
                    lvi.Checked = true;
                }
            }
            else
            {
                foreach (ListViewItem lvi in lstvConfig.Items)
                {
                    lvi.Checked = false;
                }

                // The first unchecked row's ItemChecked already cleared the box; this sets it
                // again for an empty list, where no row event fires.
                chkSelectAllConfigs.Checked = false;
            }
        }

        #endregion=============================================================================
    }
}
