/*
 * Edits three semicolon-separated registry lists for each compiler target: include directories,
 * library directories and default libraries. The constructor fills both combo boxes, keeping only
 * targets whose flag under the Supported subkey is nonzero. OnAfterCreated then loads each
 * supported target's lists into the targets array. The list view shows one list at a time. Before
 * the target or list choice changes, and on OK, UpdateTargetListOfDirs copies the visible rows
 * back into the array, so edits survive switching. OnOK then writes every supported target to the
 * current-user hive, while OnCancel writes nothing. The nested CustomList adds a browse button
 * beside the row being edited.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using EnvDTE;

namespace ToolsOptions
{
    public class DirectoriesPage : System.Windows.Forms.UserControl, EnvDTE.IDTToolsOptionsPage
	{
        #region Target and Show Enum
        /// <summary>
        /// PlayStation target
        /// </summary>
        private enum targetidx
        {
            /// <summary>
            /// Each value indexes the targets array built in the constructor, so this order must
            /// match that array. IDX_LAST doubles as the count and as the "no target" marker.
            /// </summary>
            IDX_PSP_HWR = 0,
            IDX_PS2_SNC,
            IDX_PS2_GCC,
            IDX_PS2_IOP,
            IDX_PS3_SNC_PPU,
            IDX_PS3_GCC_PPU,
            IDX_PS3_SPU,
            IDX_LAST
        }

        /// <summary>
        /// target can have multiple sections to show
        /// </summary>
        private enum showidx
        {
            /// <summary>
            /// The values match the order of items added to cmShowFor and are what CustomList
            /// compares against. SHOW_LAST means no list is chosen.
            /// </summary>
            SHOW_INCDIRS = 0,
            SHOW_LIBDIRS,
            SHOW_DEFLIBS,
            SHOW_LAST
        }
        #endregion

        /// <summary>
        /// Both fields start at their LAST sentinel, which UpdateShowList and
        /// UpdateTargetListOfDirs treat as nothing to show or save.
        /// </summary>
        private targetidx targetIdx = targetidx.IDX_LAST;
        private showidx   showIdx = showidx.SHOW_LAST;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmTarget;
        private System.Windows.Forms.ComboBox cmShowFor;

        private System.Windows.Forms.Button btCheck;
        private System.Windows.Forms.Button btNew;
        private System.Windows.Forms.Button btRemove;
        private System.Windows.Forms.Button btDown;
        private System.Windows.Forms.Button btUp;
        private CustomList lvDirList;
        private System.Windows.Forms.Label lbShowDesc;


        // some options per PlayStation target
        private TargetData[] targets;
        /// <summary>
        /// Stays false until the constructor ends. Setting SelectedIndex during construction fires
        /// the SelectedIndexChanged handlers, and this flag makes them do nothing then.
        /// </summary>
        private bool init = false;

        // resource strings
        private static System.Resources.ResourceManager resManager;

        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.Container components = null;



        //===============================================//
        public DirectoriesPage()
        {
            //---- init resource loader --------------//
            resManager = new System.Resources.ResourceManager("ToolsOptions.Resource", System.Reflection.Assembly.GetExecutingAssembly());

            ////
            /// Required for Win Form Designer support
            //
			InitializeComponent();

            // Items are added in showidx order, so cmShowFor.SelectedIndex maps straight to a
            // showidx value.
            cmShowFor.Items.Add(ResourceString("IncludeFileDirs"));  // this is used for targeting dialog boxes
            cmShowFor.Items.Add(ResourceString("LibraryFileDirs"));  // this is used for targeting dialog boxes
            cmShowFor.Items.Add(ResourceString("DefaultLibraries"));  // this is used for targeting dialog boxes

            showIdx = showidx.SHOW_INCDIRS;
            cmShowFor.SelectedIndex = (int)showIdx;


            //
            // targets
            //
            targets = new TargetData[] {
				new TargetData("PSP", "PSP", "PSP Hardware"),
				new TargetData("PlayStation2", "PlayStation2 SNC", "PlayStation2 SNC"),
				new TargetData("PlayStation2", "PlayStation2 GCC", "PlayStation2 GCC"),
				new TargetData("PlayStation2", "PlayStation2 IOP", "PlayStation2 IOP"),
				new TargetData("PS3", "PlayStation3 SNC", "PS3 SNC"),
				new TargetData("PS3", "PlayStation3 GCC", "PS3 GCC"),
				new TargetData("PS3", "PlayStation3 SPU", "PS3 SPU")
            };
            // No target is current until SetupDialog picks one.
            targetIdx = targetidx.IDX_LAST;

            // Only targets whose Supported flag is nonzero are listed, so a combo index need not
            // equal the array index.
            for (int i = 0; i < (int)targetidx.IDX_LAST; i++)
            {
                if (IsTargetSupported(targets[i].Supported))
                {
                    cmTarget.Items.Add(targets[i].TargetName);
                }
            }

            if (cmTarget.Items.Count > 0)
            {
                cmTarget.SelectedIndex = 0;
            }
            else
            {
                // With no supported target, the whole page is disabled.
                this.Enabled = false;
            }

            init = true;
        }

        /// <summary>
        /// Rereads the Supported flags and loads the include, library and default-library lists of
        /// each supported target with a non-empty name. The first one loaded becomes current, and
        /// the visible list is then rebuilt.
        /// </summary>
        protected void SetupDialog()
        {
            targetIdx = targetidx.IDX_LAST;

            for (int i = 0; i < (int)targetidx.IDX_LAST; i++)
            {
                if ( (IsTargetSupported(targets[i].Supported)) &&
                     (targets[i].TargetName != ""))
                {
                    targets[i].IncDirs = GetDirectoryListFromReg(targets[i].TargetKey, "Include Dirs");
                    targets[i].LibDirs = GetDirectoryListFromReg(targets[i].TargetKey, "Library Dirs");
                    targets[i].StdLibs = GetStdLibListFromReg(targets[i].TargetKey);

                    // see if we don't have a target selected
                    if (targetIdx == targetidx.IDX_LAST)
                    {
                        // Only the first loaded target becomes current. Later targets are loaded
                        // but not selected.
                        targetIdx = (targetidx)i;
                    }
                }
            }

            UpdateShowList();
        }

        /// <summary>
        /// Depends on the static resManager set in the constructor. Falls back to the key itself
        /// when the resource is missing or empty, so the text is never blank.
        /// </summary>
        private static string ResourceString(string name)
        {
            string s = resManager.GetString(name);
            if ((null != s) && (0 < s.Length))
                return s;
            else
                return name;
        }


        //===============================================//
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }


        //===============================================//
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DirectoriesPage));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lbShowDesc = new System.Windows.Forms.Label();
            this.cmTarget = new System.Windows.Forms.ComboBox();
            this.cmShowFor = new System.Windows.Forms.ComboBox();
            this.btCheck = new System.Windows.Forms.Button();
            this.btNew = new System.Windows.Forms.Button();
            this.btRemove = new System.Windows.Forms.Button();
            this.btUp = new System.Windows.Forms.Button();
            this.btDown = new System.Windows.Forms.Button();
            this.lvDirList = new ToolsOptions.DirectoriesPage.CustomList();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // lbShowDesc
            // 
            this.lbShowDesc.AccessibleDescription = null;
            this.lbShowDesc.AccessibleName = null;
            resources.ApplyResources(this.lbShowDesc, "lbShowDesc");
            this.lbShowDesc.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbShowDesc.Font = null;
            this.lbShowDesc.Name = "lbShowDesc";
            // 
            // cmTarget
            // 
            this.cmTarget.AccessibleDescription = null;
            this.cmTarget.AccessibleName = null;
            resources.ApplyResources(this.cmTarget, "cmTarget");
            this.cmTarget.BackgroundImage = null;
            this.cmTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmTarget.Font = null;
            this.cmTarget.Name = "cmTarget";
            this.cmTarget.SelectedIndexChanged += new System.EventHandler(this.cmTarget_SelectedIndexChanged);
            // 
            // cmShowFor
            // 
            this.cmShowFor.AccessibleDescription = null;
            this.cmShowFor.AccessibleName = null;
            resources.ApplyResources(this.cmShowFor, "cmShowFor");
            this.cmShowFor.BackgroundImage = null;
            this.cmShowFor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmShowFor.Font = null;
            this.cmShowFor.Name = "cmShowFor";
            this.cmShowFor.SelectedIndexChanged += new System.EventHandler(this.cmShowFor_SelectedIndexChanged);
            // 
            // btCheck
            // 
            this.btCheck.AccessibleDescription = null;
            this.btCheck.AccessibleName = null;
            resources.ApplyResources(this.btCheck, "btCheck");
            this.btCheck.BackgroundImage = null;
            this.btCheck.Font = null;
            this.btCheck.Name = "btCheck";
            this.btCheck.Click += new System.EventHandler(this.btCheck_Click);
            // 
            // btNew
            // 
            this.btNew.AccessibleDescription = null;
            this.btNew.AccessibleName = null;
            resources.ApplyResources(this.btNew, "btNew");
            this.btNew.BackgroundImage = null;
            this.btNew.Font = null;
            this.btNew.Name = "btNew";
            this.btNew.Click += new System.EventHandler(this.btNew_Click);
            // 
            // btRemove
            // 
            this.btRemove.AccessibleDescription = null;
            this.btRemove.AccessibleName = null;
            resources.ApplyResources(this.btRemove, "btRemove");
            this.btRemove.BackgroundImage = null;
            this.btRemove.Font = null;
            this.btRemove.Name = "btRemove";
            this.btRemove.Click += new System.EventHandler(this.btRemove_Click);
            // 
            // btUp
            // 
            this.btUp.AccessibleDescription = null;
            this.btUp.AccessibleName = null;
            resources.ApplyResources(this.btUp, "btUp");
            this.btUp.BackgroundImage = null;
            this.btUp.Font = null;
            this.btUp.Name = "btUp";
            this.btUp.Click += new System.EventHandler(this.btUp_Click);
            // 
            // btDown
            // 
            this.btDown.AccessibleDescription = null;
            this.btDown.AccessibleName = null;
            resources.ApplyResources(this.btDown, "btDown");
            this.btDown.BackgroundImage = null;
            this.btDown.Font = null;
            this.btDown.Name = "btDown";
            this.btDown.Click += new System.EventHandler(this.btDown_Click);
            // 
            // lvDirList
            // 
            this.lvDirList.AccessibleDescription = null;
            this.lvDirList.AccessibleName = null;
            resources.ApplyResources(this.lvDirList, "lvDirList");
            this.lvDirList.AutoArrange = false;
            this.lvDirList.BackgroundImage = null;
            this.lvDirList.Font = null;
            this.lvDirList.FullRowSelect = true;
            this.lvDirList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvDirList.LabelEdit = true;
            this.lvDirList.MultiSelect = false;
            this.lvDirList.Name = "lvDirList";
            this.lvDirList.UseCompatibleStateImageBehavior = false;
            this.lvDirList.View = System.Windows.Forms.View.Details;
            // 
            // DirectoriesPage
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.lvDirList);
            this.Controls.Add(this.btDown);
            this.Controls.Add(this.btUp);
            this.Controls.Add(this.btRemove);
            this.Controls.Add(this.btNew);
            this.Controls.Add(this.btCheck);
            this.Controls.Add(this.cmShowFor);
            this.Controls.Add(this.cmTarget);
            this.Controls.Add(this.lbShowDesc);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = null;
            this.Name = "DirectoriesPage";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.DirectoriesPage_Paint);
            this.ResumeLayout(false);

        }



        /////////////////////////////////////////////////
        public void OnHelp()
        {
        }


        //===============================================//
        public void OnOK()
        {
            // make sure we update our target if we're on it
            UpdateTargetListOfDirs();

            // Runs after UpdateTargetListOfDirs so the list now on screen is in the array before
            // every target is written.
            StoreDialogData();
        }


        //===============================================//
        public void GetProperties(ref object PropertiesObject)
        {
        }


        //===============================================//
        public void OnCancel()
        {
        }


        //===============================================//
        public void OnAfterCreated(EnvDTE.DTE DTEObject)
        {
            // The registry is read here, after the host has created the page. The constructor only
            // builds the combo lists.
            SetupDialog();
        }

        #region Button Events
        //===============================================//
        private void btCheck_Click(object sender, System.EventArgs e)
        {
            // don't test for std libs
            if (showIdx == showidx.SHOW_DEFLIBS)
                return;

            // get our list of directories
            string[] dirs = GetListFromDialog();
            // Missing paths and their row indices are collected side by side. Rows are scanned in
            // order, so the indices ascend.
            ArrayList notFound = new ArrayList();
            ArrayList idx2Remove = new ArrayList();

            // see what is not found
            for (int i = 0; i < dirs.Length; i++)
            {
                // Each $(NAME) token is expanded with the environment variable before the path is
                // tested. A token naming an unset variable is simply deleted.
                string tmpstr = dirs[i];

                // Empty rows are neither checked nor reported.
                if (tmpstr.Length > 0)
                {
                    bool found = false;
                    do
                    {
                        int j = tmpstr.IndexOf("$(");
                        int k = ((j == -1) ? -1 : tmpstr.IndexOf(")", j));

                        if ((j != -1) && (k != -1))
                        {
                            // For "$(SDK)\inc", j is 0 and k is 5, so the length is 5-0-2 = 3 and
                            // envStr is "SDK". Remove(0, 6) then strips "$(SDK)".
                            string envStr = tmpstr.Substring(j + 2, (k - j - 3) + 1);

                            string tmpEnv = Environment.GetEnvironmentVariable(envStr);

                            // replace with the env string
                            tmpstr = tmpstr.Remove(j, k - j + 1);

                            if (tmpEnv != null)
                                tmpstr = tmpstr.Insert(j, tmpEnv);
                        }
                        else
                        {
                            // The loop ends once no complete "$(" ... ")" pair remains. An
                            // expansion that itself contains such a pair is expanded on the next
                            // pass.
                            found = true;
                        }
                    }
                    while (!found);

                    // A relative path is resolved against the process's current directory.
                    if (!Directory.Exists(tmpstr))
                    {
                        notFound.Add(tmpstr);
                        idx2Remove.Add(i);
                    }
                }
            }

            if (notFound.Count > 0 && idx2Remove.Count > 0)
            {
                // The dialog lists the expanded paths. Rows are removed only if it reports
                // DeleteDirs.
                RemoveDirsDlg dlg = new RemoveDirsDlg(notFound);
                dlg.ShowDialog();

                if (dlg.DeleteDirs)
                {
                    // Removes from the highest index down, so each removal leaves the lower
                    // indices still to be removed in place.
                    for (int i = idx2Remove.Count - 1; i >= 0; i--)
                    {
                        lvDirList.Items.RemoveAt((int)idx2Remove[i]);
                    }
                }
            }
        }


        //===============================================//
        private void btNew_Click(object sender, System.EventArgs e)
        {
            // Inserts an empty row at the focused row's position (the top if nothing is focused),
            // records it as the selected row and opens its label editor with the browse button.
            lvDirList.Focus();
            int cursel = 0;
            if (lvDirList.FocusedItem != null)
            {
                cursel = lvDirList.FocusedItem.Index;
            }

            // Must come before OnEdit, which places the browse button using this index.
            lvDirList.SetSelectedItemIndex(cursel);
            lvDirList.Items.Insert(cursel, "");
            lvDirList.OnEdit();
            lvDirList.Items[cursel].BeginEdit();

        }


        //===============================================//
        private void btRemove_Click(object sender, System.EventArgs e)
        {
            // The Delete key in the list calls the same method.
            lvDirList.RemovelvDirItem();
        }


        //===============================================//
        private void btDown_Click(object sender, System.EventArgs e)
        {
            lvDirList.Focus();

            // Needs at least two rows. The last row can't move further down.
            if (lvDirList.Items.Count > 1)
            {
                int cursel = 0;

                if (lvDirList.FocusedItem != null)
                {
                    cursel = lvDirList.FocusedItem.Index;
                }

                if ((cursel + 1) < lvDirList.Items.Count)
                {
                    // Moves a row by removing it and reinserting its text, so only the text is
                    // carried over. BeginUpdate and EndUpdate keep this to a single repaint.
                    string tmpstr = lvDirList.Items[cursel].Text;

                    lvDirList.BeginUpdate();
                    lvDirList.Items[cursel].Remove();
                    lvDirList.Items.Insert(cursel + 1, tmpstr);
                    lvDirList.Items[cursel + 1].Focused = true;
                    lvDirList.Items[cursel + 1].Selected = true;
                    lvDirList.EndUpdate();
                }
            }
        }


        //===============================================//
        private void btUp_Click(object sender, System.EventArgs e)
        {
            lvDirList.Focus();

            if (lvDirList.Items.Count > 1)
            {
                int cursel = 0;

                if (lvDirList.FocusedItem !=  null)
                {
                    cursel = lvDirList.FocusedItem.Index;
                }

                // The top row stays where it is.
                if (cursel > 0)
                {
                    string tmpstr = lvDirList.Items[cursel].Text;

                    lvDirList.BeginUpdate();
                    lvDirList.Items[cursel].Remove();
                    lvDirList.Items.Insert(cursel - 1, tmpstr);
                    lvDirList.Items[cursel - 1].Focused = true;
                    lvDirList.Items[cursel - 1].Selected = true;
                    lvDirList.EndUpdate();
                }
            }
        }
        #endregion

        #region Combo Box Events

        //===============================================//
        private void cmShowFor_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Saves the current list into the array before switching, so edits survive changing
            // the view.
            if (init)
            {
                // make sure we update our target if we're on it
                UpdateTargetListOfDirs();

                int sel = cmShowFor.SelectedIndex;
                if (sel < (int)showidx.SHOW_LAST)
                {
                    showIdx = (showidx)sel;
                }

                UpdateShowList();
            }
        }


        //===============================================//
        private void cmTarget_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (init)
            {
                // make sure we update our target if we're on it
                UpdateTargetListOfDirs();

                // Targets are matched by display name because the combo holds only supported
                // targets and its index can differ from the array index.
                string s = cmTarget.SelectedItem.ToString();

                for (int i = 0; i < targets.Length; i++)
                {
                    if (s == targets[i].TargetName)
                    {
                        targetIdx = (targetidx)i;
                        UpdateShowList();
                        break;
                    }
                }
            }
        }
        #endregion

        #region Directory Manipulation

        //===============================================//
        private string[] GetDirectoryListFromReg(string RegTarget, string RegDirs)
        {
            // A missing value becomes "", and Split turns that into one empty element rather than
            // an empty array. UpdateShowList skips such elements.
            string regStr = "";

            // Directory lists live under Target Info\<target key>\Directories. The user hive is
            // read first, then the machine hive.
            object value = GetVsiSetting(RegDirs, @"Target Info\" + RegTarget + @"\Directories");

            if ( null != value)
                regStr = value.ToString();

            // For example, "C:\a;;C:\b" gives three entries, the middle one empty.
            return regStr.Split(';');
        }


        //===============================================//
        private void SetDirectoryListInReg(string RegTarget, string RegDirs, string[] Dirs)
        {
            // Empty entries are dropped when the array is joined.
            string newStr = GetStringFromList(Dirs);

            // make sure the parent key exists
            string subKey = "SOFTWARE\\PriveTra\\ProDG VSI.NET\\Target Info";
            // Each key level is opened read-only just to test whether it exists. A missing level
            // is created and its handle closed.
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(subKey))
                if (rk == null)
                    Registry.CurrentUser.CreateSubKey(subKey)?.Close();
            
            // make sure the target key exists
            subKey += @"\" + RegTarget;
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(subKey))
                if (rk == null)
                    Registry.CurrentUser.CreateSubKey(subKey)?.Close();

            // make sure the directories key exists
            subKey += @"\Directories";
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(subKey))
                if (rk == null)
                    Registry.CurrentUser.CreateSubKey(subKey)?.Close();

            // Written to the current-user hive only, which shadows any machine value on the next
            // read.
            SetVsiSetting(RegDirs, newStr, @"Target Info\" + RegTarget + @"\Directories");
        }


        //===============================================//
        private string[] GetStdLibListFromReg(string RegTarget)
        {
            string regStr = "";

            // Default libraries sit directly under the target key, not under Directories.
            object value = GetVsiSetting("Standard Libs", @"Target Info\" + RegTarget);

            if (null != value)
                regStr = value.ToString();

            return regStr.Split(';');
        }


        //===============================================//
        private void SetStdLibListInReg(string RegTarget, string[] Libs)
        {
            string newStr = GetStringFromList(Libs);

            // make sure the parent key exists
            string subKey = "SOFTWARE\\PriveTra\\ProDG VSI.NET\\Target Info";
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(subKey))
                if (rk == null)
                    Registry.CurrentUser.CreateSubKey(subKey)?.Close();

            // make sure the target key exists
            subKey += @"\" + RegTarget;
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(subKey))
                if (rk == null)
                    Registry.CurrentUser.CreateSubKey(subKey)?.Close();

            // As with the directory lists, this goes to the current-user hive only.
            SetVsiSetting("Standard Libs", newStr, @"Target Info\" + RegTarget);
        }


        //===============================================//
        private string GetStringFromList(string[] List)
        {
            // Joins the non-empty entries with ';' and no trailing separator. For example,
            // {"a","","b"} gives "a;b", and an array of only empty strings gives "".
            string tmpStr = "";
            bool firstTime = true;

            for (int i = 0; i < List.Length; i++)
            {
                // if there's a string, add it to the directories string
                if (List[i].Length > 0)
                {
                    if (!firstTime)
                        tmpStr += ";";

                    firstTime = false;

                    tmpStr += List[i];
                 }
            }

            return tmpStr;
        }


        //===============================================//
        private void UpdateShowList()
        {
            // The list is cleared first, so with no current target it stays empty.
            lvDirList.Items.Clear();

            if (targetIdx < targetidx.IDX_LAST)
            {
                string[] dirs;

                // Each case also sets the description and whether the existence check applies.
                switch (showIdx)
                {
                    case showidx.SHOW_INCDIRS:
                        dirs = targets[(int)targetIdx].IncDirs;
                        lbShowDesc.Text = ResourceString("IncludeFileDirsDesc");
                        btCheck.Enabled = true;
                        break;

                    case showidx.SHOW_LIBDIRS:
                        dirs = targets[(int)targetIdx].LibDirs;
                        lbShowDesc.Text = ResourceString("LibraryFileDirsDesc");
                        btCheck.Enabled = true;
                        break;

                    case showidx.SHOW_DEFLIBS:
                        dirs = targets[(int)targetIdx].StdLibs;
                        lbShowDesc.Text = ResourceString("DefaultLibrariesDesc");
                        // Default libraries are names, not directories, so the existence check is
                        // disabled.
                        btCheck.Enabled = false;
                        break;

                    // Reached when showIdx is SHOW_LAST. No rows and no description are shown.
                    default:
                        dirs = new string[] { "" };
                        lbShowDesc.Text = "";
                        btCheck.Enabled = false;
                        break;
                }

                foreach (string stitem in dirs)
                {
                    // Skips the empty pieces that Split leaves for a missing value or a doubled
                    // separator.
                    if (!string.IsNullOrEmpty(stitem.ToString()))
                    {
                        lvDirList.Items.Add(stitem);
                    }
                }

                // Tells CustomList which browse dialog to open: a folder picker for the two
                // directory views, a file picker otherwise.
                lvDirList.SetComboIndex((int)showIdx);
            }
            else
            {
                lbShowDesc.Text = "";
            }
        }


        //===============================================//
        private string[] GetListFromDialog()
        {
            // Copies the row texts in display order, empty rows included. Empty ones are dropped
            // later, when the list is joined.
            int nNumItems = lvDirList.Items.Count;
            string[] tmpStr = new string[nNumItems];

            for (int i = 0; i < nNumItems; i++)
            {
                tmpStr[i] = lvDirList.Items[i].Text;
            }

            return tmpStr;
        }


        //===============================================//
        private void UpdateTargetListOfDirs()
        {
            // Does nothing while no target is current, for example before SetupDialog runs.
            if (targetIdx < targetidx.IDX_LAST)
            {
                string[] dirs = GetListFromDialog();

                // There is no default branch, so nothing is stored while showIdx is SHOW_LAST.
                switch (showIdx)
                {
                    case showidx.SHOW_INCDIRS:
                        targets[(int)targetIdx].IncDirs = dirs;
                        break;

                    case showidx.SHOW_LIBDIRS:
                        targets[(int)targetIdx].LibDirs = dirs;
                        break;

                    case showidx.SHOW_DEFLIBS:
                        targets[(int)targetIdx].StdLibs = dirs;
                        break;
                }
            }
        }


        //===============================================//
        private void StoreDialogData()
        {
            //
            // resave all targets stored in 'targets'
            //
            for (int i = 0; i < targets.Length; i++)
            {
                // Rereads the Supported flag, so a target whose flag has since become zero is
                // skipped.
                if (IsTargetSupported(targets[i].Supported))
                {
                    // Every supported target is rewritten on OK, even those the user never viewed.
                    SetDirectoryListInReg(targets[i].TargetKey, "Include Dirs", targets[i].IncDirs);
                    SetDirectoryListInReg(targets[i].TargetKey, "Library Dirs", targets[i].LibDirs);
                    SetStdLibListInReg(targets[i].TargetKey, targets[i].StdLibs);
                }
            }
        }


        //===============================================//
        private bool IsTargetSupported(string TargetValue)
        {
            // supported values are under HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE
            object regValue = GetVsiSetting(TargetValue, "Supported");
            
            // Reads the named flag from the Supported subkey, user hive first. An absent flag
            // means unsupported and any nonzero number means supported. Text that isn't a number
            // makes Convert.ToInt32 throw.
            if (null != regValue)
            {
                if ( 0 != Convert.ToInt32(regValue.ToString()))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Registry Settings
        //===============================================//
        protected object GetVsiSetting(string Name)
        {
            return GetVsiSetting(Name, "");
        }



        //===============================================//
        protected object GetVsiSetting(string Name, string SubKey)
        {
            string subkey = "";

            //---- protect the end of the subkey name --//
            if (0 < SubKey.Length)
            {
                // The leading backslash joins the subkey to the root path. An empty SubKey leaves
                // the root key itself.
                subkey = @"\" + SubKey;
            }

            //---- check for the user key -----------//
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET" + subkey);

            // A missing user key, or a user key without the value, falls through to the
            // local-machine key.
            if (null != rk)
            {
                object value = rk.GetValue(Name);
                rk.Close();

                if (null != value)
                    return value;
            }

            //---- not found, try the machine key --//
            rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET" + subkey);

            // The machine-hive result is returned as is, which is null when that hive lacks the
            // value too.
            if (null != rk)
                using (rk)
                    return rk.GetValue(Name);

            //---- not found, return null ----------//
            return null;
        }


        //===============================================//
        protected void SetVsiSetting(string Name, object Value)
        {
            SetVsiSetting(Name, Value, "");
        }
        #endregion

        private void DirectoriesPage_Paint(object sender, PaintEventArgs e)
        {
            // Repaints the list whenever the page paints.
            lvDirList.Refresh();
        }


        //===============================================//
        protected void SetVsiSetting(string Name, object Value, string SubKey)
        {
            string subkey = "";

            //---- protect the end of the subkey name --//
            if (0 < SubKey.Length)
            {
                subkey = @"\" + SubKey;
            }

            //---- try to open the key, create if needed --//
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET" + subkey, true);

            // The key is opened writable. If it is absent, CreateSubKey makes it along with any
            // missing parent keys.
            if (null == rk)
            {
                rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET" + subkey);
            }

            //---- and set the value ----------------//
            if (null != rk)
                using (rk)
                    rk.SetValue(Name, Value);
        }

        /// <summary>
        /// A list view with one column and a hidden "..." button. OnEdit shows the button beside
        /// the row being edited. Clicking it opens a folder or file dialog, chosen by m_cbIndex,
        /// and writes the choice into that row.
        /// </summary>
        public class CustomList : ListView
        {
            /// <summary>
            /// Width of the browse button in pixels. OnEdit narrows the column by this plus
            /// COLUMN_GAP.
            /// </summary>
            private const int BTNWIDTH = 30;
            private const int COLUMN_GAP = 2;
            /// <summary>
            /// Window message number for a paint request, tested in WndProc.
            /// </summary>
            private const int WM_PAINT = 0x0F;
            private const int BUTTON_HEIGHT_OFFSET = 2;

            private System.Windows.Forms.Button m_browsebtn;
            private FolderBrowserDialog m_browsefolderdlg;
            private OpenFileDialog m_browsefiledlg;
            private ColumnHeader m_columnheader;
            private System.Drawing.FontFamily m_btnfontstyle;
            private Font m_btnfont;
            private int m_ColumnWidth;
            /// <summary>
            /// Set through SetComboIndex to a showidx value. At -1, Browsebtn_MouseUp takes the
            /// file-dialog branch.
            /// </summary>
            private int m_cbIndex = -1;
            /// <summary>
            /// Row that OnEdit and the browse button act on. CustomList_MouseUp sets it to -1 after
            /// a click that isn't a left click on a selected row.
            /// </summary>
            private int m_selecteditemindex = -1;


            public CustomList()
                : base()
            {
                ////
                // instantiate subcontrols
                //
                m_browsebtn = new System.Windows.Forms.Button();
                m_columnheader = new ColumnHeader();
                m_browsefolderdlg = new FolderBrowserDialog();
                m_browsefiledlg = new OpenFileDialog();
                m_btnfontstyle = new FontFamily("Courier New");
                m_btnfont = new Font(m_btnfontstyle, 6F, FontStyle.Bold);

                this.DoubleBuffered = true;     // this removes the flickering

                // The column and button must be created before InitCtrlProperties configures them.
                // Handlers are attached last.
                AddSubCtrls();
                InitCtrlProperties();
                SetupEvents();
            }

            protected override void WndProc(ref Message m)
            {
                int msgID = m.Msg;

                // On each paint message, the control and its child controls are invalidated, so
                // the browse button redraws along with the list.
                if (msgID == WM_PAINT) // WM_PAINT
                {
                    this.UpdateStyles();
                    this.Invalidate(true);
                }

                base.WndProc(ref m);
            }

            private void InitCtrlProperties()
            {
                m_browsebtn.Visible = false;
                m_browsebtn.Font = m_btnfont;
                m_browsebtn.Text = "...";
                m_browsebtn.TabStop = false;
                m_browsebtn.Font = m_btnfont;
                // Initial column width. OnEdit saves and narrows it, and CustomList_AfterLabelEdit
                // restores the saved value.
                m_columnheader.Width = 700;
                m_browsefolderdlg.ShowNewFolderButton = true;
                m_browsefiledlg.Multiselect = false;
            }


            private void AddSubCtrls()
            {
                // Add the column to the current list of columns.
                this.Columns.AddRange(new ColumnHeader[] { m_columnheader });

                // Add the subcontrols to the custom list control
                this.Controls.Add(m_browsebtn);
            }

            private void SetupEvents()
            {
                this.MouseUp += new MouseEventHandler(CustomList_MouseUp);
                this.KeyUp += new KeyEventHandler(CustomList_KeyUp);
                this.AfterLabelEdit += new LabelEditEventHandler(CustomList_AfterLabelEdit);
                m_browsebtn.MouseUp += new MouseEventHandler(Browsebtn_MouseUp);
            }

            /// <summary>
            /// Removes the focused row, or the first row if none is focused. Focus then moves to
            /// the row now at that position, or to the new last row if the removed row was last.
            /// </summary>
            public void RemovelvDirItem()
            {
                this.Focus();

                if (this.Items.Count > 0)
                {
                    int cursel = 0;

                    if (this.FocusedItem != null)
                    {
                        cursel = this.FocusedItem.Index;
                    }

                    // With three rows and index 2 focused, lastelem is true, so focus moves to
                    // index 1 after the removal.
                    bool lastelem = (cursel + 1) == this.Items.Count;

                    this.Items[cursel].Remove();

                    if (this.Items.Count > 0)
                    {
                        if (lastelem)
                        {
                            cursel--;
                        }
                        this.Items[cursel].Focused = true;
                        this.Items[cursel].Selected = true;
                    }
                }
            }

            public int GetSelectedItemIndex()
            {
                return m_selecteditemindex;
            }

            public void SetSelectedItemIndex(int index)
            {
                m_selecteditemindex = index;
            }

            public int GetbtnWidth()
            {
                return BTNWIDTH;
            }

            /// <summary>
            /// Saves the column width, narrows the column to leave room for the button and shows
            /// the button on the row at m_selecteditemindex. Callers set that index first.
            /// </summary>
            public void OnEdit()
            {
                Rectangle itemrect, rect;
                rect = new Rectangle();

                rect = this.ClientRectangle;
                m_ColumnWidth = m_columnheader.Width;
                

                m_columnheader.Width = rect.Width - GetbtnWidth() - COLUMN_GAP;
                itemrect = this.GetItemRect(m_selecteditemindex);
                // X is the item rectangle's width, which puts the button at the row's right end.
                // BUTTON_HEIGHT_OFFSET makes it 2 pixels taller than the row.
                m_browsebtn.SetBounds(itemrect.Width, itemrect.Y, GetbtnWidth(), itemrect.Height + BUTTON_HEIGHT_OFFSET);
                m_browsebtn.Visible = true;
            }

            public void SetComboIndex(int index)
            {
                m_cbIndex = index;
            }

            private void Browsebtn_MouseUp(object sender, MouseEventArgs e)
            {
                // The row's current text seeds the dialog: as the starting folder for directories,
                // or as the initial directory for files.
                String dirpath = this.Items[m_selecteditemindex].Text;

                // Folder picker for the include and library views. Any other m_cbIndex uses the
                // file picker.
                if (m_cbIndex == (int)showidx.SHOW_INCDIRS || m_cbIndex == (int)showidx.SHOW_LIBDIRS)
                {
                    m_browsefolderdlg.SelectedPath = dirpath;
                    System.Windows.Forms.DialogResult result = m_browsefolderdlg.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        this.Items[m_selecteditemindex].Text = m_browsefolderdlg.SelectedPath;
                    }
                }
                
                else
                {
                    if (dirpath != null)
                    {
                        m_browsefiledlg.InitialDirectory = dirpath;
                    }

                    System.Windows.Forms.DialogResult result = m_browsefiledlg.ShowDialog();
                    
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        this.Items[m_selecteditemindex].Text = m_browsefiledlg.FileName;
                    }
                }                
            }

            private void CustomList_KeyUp(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Delete)
                {
                    RemovelvDirItem();
                }
            }

            /// <summary>
            /// Works as a two-step click. A left click on a selected row first records its index,
            /// and a second left click on the same row opens the editor with the browse button. Any
            /// other click clears the recorded index.
            /// </summary>
            private void CustomList_MouseUp(object sender, MouseEventArgs e)
            {
                ListViewItem item = this.FocusedItem;
                int index;

                if (item != null)
                {
                    if (e.Button == System.Windows.Forms.MouseButtons.Left && item.Selected == true)
                    {
                        index = GetSelectedItemIndex();

                        if (index == item.Index)
                        {
                            OnEdit();
                            this.Items[item.Index].BeginEdit();
                        }
                        else
                        {
                            SetSelectedItemIndex(item.Index);
                        }
                    }

                    else
                    {
                        SetSelectedItemIndex(-1);
                    }
                }
            }

            private void CustomList_AfterLabelEdit(object sender, LabelEditEventArgs e)
            {
                // Runs whether the edit was accepted or cancelled. It hides the button and
                // restores the width that OnEdit saved.
                m_browsebtn.Visible = false;
                this.Columns[0].Width = m_ColumnWidth;
                m_browsebtn.Visible = false;
            }
        }

    }
}
