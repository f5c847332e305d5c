/*
 * A wizard page where the user picks which kinds of settings to convert in an imported solution
 * and then starts the conversion. The constructor stores the previous page, the solution, its path
 * and the log list, collects the option check boxes into one list, hooks them to a shared handler
 * and checks them. On Load the captions come from resources and the previous page is hidden. Next
 * copies each box into the solution's flags and, if any box is checked, converts, saves and shows
 * a completion dialog. The select-all box and the shared handler keep each other in step.
 */
namespace AddSNCConfig_GUI.Source.Forms
{
    using AddSNCConfig;
    using AddSNCConfig_GUI;
    using AddSNCConfig_GUI.Properties;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// This form allows the user to specify the types of options that will be converted in the solution.
    /// </summary>
    public class ConversionOptionsFrm : WizardTemplateFrm
    {
        /// <summary>
        /// Owns the ToolTip, so disposing it in Dispose frees the tooltip too.
        /// </summary>
        private System.ComponentModel.IContainer components;

        // The replica of the Visual Studio solution the user imported
        private VisStudSolution Solution;
        // The file path of the solution that the user imported
        private string strSolutionFilePath;
        /// <summary>
        /// Created on the first successful conversion and reused on later Next clicks, so the
        /// completion dialog is built at most once per instance of this page.
        /// </summary>
        private ConversionCompleteFrm NextForm;
        private SelectConfigurationsFrm PreviousForm;

        /// <summary>
        /// Check boxes that give program options.
        /// </summary>
        #region Controls

        private Label lblSubtitle;
        private Label lblInstructions;
        private System.Windows.Forms.GroupBox grpbxOptions;
        private Label lblInstructions2;
        private CheckBox chkbxCompilerSwitch;
        private CheckBox chkbxUnknownSwitches;
        private CheckBox chkbxBuildStep;
        private CheckBox chkbxPreHeader;
        private CheckBox chkBxDefines;
        private System.Windows.Forms.CheckBox chkbxLinkerSwitch;
        private System.Windows.Forms.ToolTip ToolTipBuildStep;
        #endregion
        // Holds the list of file again for logging purpose
        ArrayList ArrProgressReport = new ArrayList();
        /// <summary>
        /// Array of check boxes that were created.
        /// </summary>
        ArrayList FormCheckBoxes = new ArrayList(6);
        private CheckBox chkbxSelectall;
        private CheckBox chkbxMultiByte;

        /// <summary>
        /// Constructor of the Conversion Options From
        /// </summary>
        /// <param name="Previous">The form previous to this</param>
        /// <param name="VsSolution">The replica of the Visual Studio solution the user imported</param>
        /// <param name="strSolutionPath">The file path of the solution that the user imported</param>
        public ConversionOptionsFrm(SelectConfigurationsFrm Previous, VisStudSolution VsSolution, string strSolutionPath, ArrayList ArrLogFile)
        {
            // A null argument leaves the matching field at its default null value.
            if(Previous != null)
                PreviousForm = Previous;
            if(VsSolution != null)
                Solution = VsSolution;
            strSolutionFilePath = strSolutionPath;
            
            // The log list is stored by reference and handed unchanged to the completion form.
            ArrProgressReport = ArrLogFile;
            
            //
            // Required for Windows Forms Designer support
            //
            InitializeComponent();

            //Manually added control initialization
            #region Manual Initialization of Controls

            FormCheckBoxes.Add(this.chkbxCompilerSwitch);
            FormCheckBoxes.Add(this.chkbxLinkerSwitch);
            FormCheckBoxes.Add(this.chkBxDefines);
            FormCheckBoxes.Add(this.chkbxPreHeader);
            FormCheckBoxes.Add(this.chkbxBuildStep);
            FormCheckBoxes.Add(this.chkbxUnknownSwitches);
            // Seven option boxes in all; the select-all box is kept out of this list, so it never
            // counts as an option in CheckOptionsSelected or in the all-checked test.
            FormCheckBoxes.Add(this.chkbxMultiByte);

            //Set a event handlers
            foreach(CheckBox chkbx in FormCheckBoxes)
            {
                // The handler is attached before Checked is set, so each assignment raises it;
                // boxes one to six leave select-all alone because later boxes are still clear, and
                // checking the seventh makes every box true, which checks select-all.
                chkbx.CheckedChanged += new EventHandler(this.ChkbxOption_CheckedChanged);
                chkbx.Checked = true;
            }

            //Multibyte set check if on Japanese else clear
            string lstrEnvVar = System.Environment.GetEnvironmentVariable("SN_LANG");
            // The comparison ignores case, so "Japanese" and "JAPANESE" both match, and a missing
            // or empty variable takes the else branch. Clearing the box here raises the shared
            // handler, so outside Japanese the page opens with six options checked and select-all
            // clear.
            if (!string.IsNullOrEmpty(lstrEnvVar) && string.Compare(lstrEnvVar, "japanese", true) == 0 )
            {
                this.chkbxMultiByte.Checked = true;
            }
            else
	        {
                this.chkbxMultiByte.Checked = false;
	        }
            #endregion
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConversionOptionsFrm));
            this.lblSubtitle = new System.Windows.Forms.Label();
            this.lblInstructions = new System.Windows.Forms.Label();
            this.grpbxOptions = new System.Windows.Forms.GroupBox();
            this.chkbxMultiByte = new System.Windows.Forms.CheckBox();
            this.chkbxUnknownSwitches = new System.Windows.Forms.CheckBox();
            this.chkbxBuildStep = new System.Windows.Forms.CheckBox();
            this.chkbxPreHeader = new System.Windows.Forms.CheckBox();
            this.chkBxDefines = new System.Windows.Forms.CheckBox();
            this.chkbxLinkerSwitch = new System.Windows.Forms.CheckBox();
            this.chkbxCompilerSwitch = new System.Windows.Forms.CheckBox();
            this.lblInstructions2 = new System.Windows.Forms.Label();
            this.ToolTipBuildStep = new System.Windows.Forms.ToolTip(this.components);
            this.chkbxSelectall = new System.Windows.Forms.CheckBox();
            this.grpbxOptions.SuspendLayout();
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
            this.lblSubtitle.TabIndex = 40;
            this.lblSubtitle.Text = "SubtitleText";
            // 
            // lblInstructions
            // 
            this.lblInstructions.BackColor = System.Drawing.Color.Transparent;
            this.lblInstructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInstructions.Location = new System.Drawing.Point(180, 141);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(502, 56);
            this.lblInstructions.TabIndex = 40;
            this.lblInstructions.Text = "Instructions1";
            // 
            // grpbxOptions
            // 
            this.grpbxOptions.BackColor = System.Drawing.Color.Transparent;
            this.grpbxOptions.Controls.Add(this.chkbxMultiByte);
            this.grpbxOptions.Controls.Add(this.chkbxUnknownSwitches);
            this.grpbxOptions.Controls.Add(this.chkbxBuildStep);
            this.grpbxOptions.Controls.Add(this.chkbxPreHeader);
            this.grpbxOptions.Controls.Add(this.chkBxDefines);
            this.grpbxOptions.Controls.Add(this.chkbxLinkerSwitch);
            this.grpbxOptions.Controls.Add(this.chkbxCompilerSwitch);
            this.grpbxOptions.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.grpbxOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpbxOptions.Location = new System.Drawing.Point(183, 200);
            this.grpbxOptions.Name = "grpbxOptions";
            this.grpbxOptions.Size = new System.Drawing.Size(300, 173);
            this.grpbxOptions.TabIndex = 43;
            this.grpbxOptions.TabStop = false;
            this.grpbxOptions.Text = "OptionsBox";
            // 
            // chkbxMultiByte
            // 
            this.chkbxMultiByte.AutoSize = true;
            this.chkbxMultiByte.Location = new System.Drawing.Point(6, 145);
            this.chkbxMultiByte.Name = "chkbxMultiByte";
            this.chkbxMultiByte.Size = new System.Drawing.Size(112, 19);
            this.chkbxMultiByte.TabIndex = 7;
            this.chkbxMultiByte.Text = "Multi-byte chars";
            this.chkbxMultiByte.UseVisualStyleBackColor = true;
            // 
            // chkbxUnknownSwitches
            // 
            this.chkbxUnknownSwitches.AutoSize = true;
            this.chkbxUnknownSwitches.Location = new System.Drawing.Point(6, 125);
            this.chkbxUnknownSwitches.Name = "chkbxUnknownSwitches";
            this.chkbxUnknownSwitches.Size = new System.Drawing.Size(128, 19);
            this.chkbxUnknownSwitches.TabIndex = 6;
            this.chkbxUnknownSwitches.Text = "unknown Switches";
            this.chkbxUnknownSwitches.UseVisualStyleBackColor = true;
            // 
            // chkbxBuildStep
            // 
            this.chkbxBuildStep.AutoSize = true;
            this.chkbxBuildStep.Location = new System.Drawing.Point(6, 105);
            this.chkbxBuildStep.Name = "chkbxBuildStep";
            this.chkbxBuildStep.Size = new System.Drawing.Size(82, 19);
            this.chkbxBuildStep.TabIndex = 5;
            this.chkbxBuildStep.Text = "Build Step";
            this.ToolTipBuildStep.SetToolTip(this.chkbxBuildStep, "Text");
            this.chkbxBuildStep.UseVisualStyleBackColor = true;
            // 
            // chkbxPreHeader
            // 
            this.chkbxPreHeader.AutoSize = true;
            this.chkbxPreHeader.Location = new System.Drawing.Point(6, 85);
            this.chkbxPreHeader.Name = "chkbxPreHeader";
            this.chkbxPreHeader.Size = new System.Drawing.Size(144, 19);
            this.chkbxPreHeader.TabIndex = 4;
            this.chkbxPreHeader.Text = "Precompiled headers";
            this.chkbxPreHeader.UseVisualStyleBackColor = true;
            // 
            // chkBxDefines
            // 
            this.chkBxDefines.AutoSize = true;
            this.chkBxDefines.Location = new System.Drawing.Point(6, 65);
            this.chkBxDefines.Name = "chkBxDefines";
            this.chkBxDefines.Size = new System.Drawing.Size(136, 19);
            this.chkBxDefines.TabIndex = 3;
            this.chkBxDefines.Text = "Pre-Process defines";
            this.chkBxDefines.UseVisualStyleBackColor = true;
            // 
            // chkbxLinkerSwitch
            // 
            this.chkbxLinkerSwitch.AutoSize = true;
            this.chkbxLinkerSwitch.Location = new System.Drawing.Point(6, 45);
            this.chkbxLinkerSwitch.Name = "chkbxLinkerSwitch";
            this.chkbxLinkerSwitch.Size = new System.Drawing.Size(112, 19);
            this.chkbxLinkerSwitch.TabIndex = 2;
            this.chkbxLinkerSwitch.Text = "Linker Switches";
            this.chkbxLinkerSwitch.UseVisualStyleBackColor = true;
            // 
            // chkbxCompilerSwitch
            // 
            this.chkbxCompilerSwitch.AutoSize = true;
            this.chkbxCompilerSwitch.Location = new System.Drawing.Point(6, 25);
            this.chkbxCompilerSwitch.Name = "chkbxCompilerSwitch";
            this.chkbxCompilerSwitch.Size = new System.Drawing.Size(128, 19);
            this.chkbxCompilerSwitch.TabIndex = 1;
            this.chkbxCompilerSwitch.Text = "Compiler Switches";
            this.chkbxCompilerSwitch.UseVisualStyleBackColor = true;
            // 
            // lblInstructions2
            // 
            this.lblInstructions2.AutoSize = true;
            this.lblInstructions2.BackColor = System.Drawing.Color.Transparent;
            this.lblInstructions2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInstructions2.Location = new System.Drawing.Point(180, 418);
            this.lblInstructions2.Name = "lblInstructions2";
            this.lblInstructions2.Size = new System.Drawing.Size(76, 15);
            this.lblInstructions2.TabIndex = 44;
            this.lblInstructions2.Text = "Instructions2";
            // 
            // chkbxSelectall
            // 
            this.chkbxSelectall.AutoSize = true;
            this.chkbxSelectall.BackColor = System.Drawing.Color.Transparent;
            this.chkbxSelectall.Location = new System.Drawing.Point(189, 389);
            this.chkbxSelectall.Name = "chkbxSelectall";
            this.chkbxSelectall.Size = new System.Drawing.Size(69, 17);
            this.chkbxSelectall.TabIndex = 45;
            this.chkbxSelectall.Text = global::AddSNCConfig_GUI.Properties.Resources.SelectAll;
            this.chkbxSelectall.UseVisualStyleBackColor = false;
            this.chkbxSelectall.Click += new System.EventHandler(this.chkbxSelectall_Click);
            // 
            // ConversionOptionsFrm
            // 
            this.ClientSize = new System.Drawing.Size(692, 516);
            this.Controls.Add(this.chkbxSelectall);
            this.Controls.Add(this.lblInstructions2);
            this.Controls.Add(this.grpbxOptions);
            this.Controls.Add(this.lblInstructions);
            this.Controls.Add(this.lblSubtitle);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConversionOptionsFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ConversionOptionsfrm";
            this.Load += new System.EventHandler(this.ConversionOptionsfrm_Load);
            this.Controls.SetChildIndex(this.lblTitle, 0);
            this.Controls.SetChildIndex(this.lblSubtitle, 0);
            this.Controls.SetChildIndex(this.lblInstructions, 0);
            this.Controls.SetChildIndex(this.grpbxOptions, 0);
            this.Controls.SetChildIndex(this.lblInstructions2, 0);
            this.Controls.SetChildIndex(this.chkbxSelectall, 0);
            this.grpbxOptions.ResumeLayout(false);
            this.grpbxOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Form Event Handlers

        /// <summary>
        /// Replaces the designer placeholder texts with resource strings and renames the Next
        /// button to the convert caption.
        /// </summary>
        private void AssignControlLabels()
        {
            //Assign form controls labels from resource file
            this.lblSubtitle.Text = Resources.SelectConversionOptionsSubtitle;
            this.lblInstructions.Text = Resources.SelectConversionOptionsText;
            this.lblInstructions2.Text = Resources.ClickConvertToContinue;
            this.SetFormTitle(Resources.SelectConversionOptionsTitle);

            this.grpbxOptions.Text = Resources.ConversionRadioGroup;

            this.chkbxCompilerSwitch.Text = Resources.ConvertCompilerSwitchesRadioCaption;
            this.chkbxLinkerSwitch.Text = Resources.ConvertLinkerSwitchesRadioCaption;
            this.chkBxDefines.Text = Resources.ConvertPrecompiledHeaderSettingsRadioCaption;
            this.chkbxPreHeader.Text = Resources.ConvertPrecompiledHeadersRadioCaption;
            this.chkbxBuildStep.Text = Resources.ConvertMakeFselfBuildStepRadioCaption;
            this.chkbxUnknownSwitches.Text = Resources.CopyUnknownSwitchesRadioCaption;
            this.chkbxMultiByte.Text = Resources.AddMultiByteSwitch;

            this.ToolTipBuildStep.SetToolTip(this.chkbxBuildStep, Resources.ConvertMakeFselfBuildStepRadioToolTip);
            this.ToolTipBuildStep.SetToolTip(this.chkbxUnknownSwitches, Resources.CopyUnknownSwitchesRadioToolTip);
            this.RenameButtonCtrl(WizardTemplateFrm.WizardPushButtons.Next, Resources.ConvertButtonCaption);
        }

        /// <summary>
        /// Returns at the first checked box; returns false when none is checked.
        /// </summary>
        private bool CheckOptionsSelected()
        {
            foreach(CheckBox chkbx in FormCheckBoxes)
            {
                if(chkbx.Checked == true)
                    return true;
            }
            return false;
        }
        #endregion


        #region WIZARD TEMPLATE EVENT HANDLERS
        /// <summary>
        /// The previous page is hidden only after this page is made visible.
        /// </summary>
        private void ConversionOptionsfrm_Load(object sender, System.EventArgs e)
        {
            AssignControlLabels();
            CenterToParent();
            this.Visible = true;
            PreviousForm.Hide();
            this.Focus();
        }
        /// <summary>
        /// Overriden Next_Click event handler
        /// </summary>
        /// <param name="sender">form object</param>
        /// <param name="e">event arguements</param>
        protected override void btnNext_Click(object sender, System.EventArgs e)
        {
            //Recieve the form options selected
            Solution.convertCompilerSwitches = this.chkbxCompilerSwitch.Checked;
            // The flags are copied before the selection check, so even when the conversion is
            // refused the solution holds all-false flags.
            Solution.convertLinkerSwitches = this.chkbxLinkerSwitch.Checked;
            Solution.convertPreprocDefines = this.chkBxDefines.Checked;
            Solution.convertPCHSettings = this.chkbxPreHeader.Checked;
            Solution.convertMakeFself = this.chkbxBuildStep.Checked;
            Solution.copyUnknownGCCFlags = this.chkbxUnknownSwitches.Checked;
            Solution.AddMultiByteSupport = this.chkbxMultiByte.Checked;

            //If atleast one of the options is selected user can convert the solution else not
            if(CheckOptionsSelected() == true)
            {
                // Conversion runs before SaveAll, so the saved output reflects the flags set just
                // above.
                Solution.verboseProgressMessages = true;
                Solution.DoConversion();
                Solution.SaveAll();

                // The completion form gets the solution path, the shared log list and this page.
                if(this.NextForm == null)
                    NextForm = new ConversionCompleteFrm(strSolutionFilePath, ArrProgressReport, this);

                //Pop the conversion complete dialog box
                NextForm.ShowDialog();
            }
            else
                MessageBox.Show(null, Resources.SelectConversionOption, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Runs in both branches; in the conversion branch ShowDialog is modal, so this line
            // waits until the completion dialog closes.
            bPreviousPressed = false;
        }


        /// <summary>
        /// Overrden Previous_Click event handler
        /// </summary>
        /// <param name="sender">form object</param>
        /// <param name="e">event arguements</param>
        protected override void btnPrevious_Click(object sender, System.EventArgs e)
        {
            // The flag is set before the previous page is shown. That page is moved to this form's
            // location so it appears in the same place. Hide rather than Close keeps this form and
            // its check-box state in memory.
            bPreviousPressed = true; 
            PreviousForm.Location = this.Location;
            PreviousForm.BringToFront();
            PreviousForm.Show();
            this.Hide();        
        }
         

        #endregion

        /// <summary>
        /// All the form options share this event
        /// </summary>
        /// <param name="sender">from object</param>
        /// <param name="e">event arguements</param>
        private void ChkbxOption_CheckedChanged(object sender, System.EventArgs e)
        {
            // Unchecking any option clears select-all. Checking one sets select-all only when
            // every listed option is checked. Setting Checked in code raises CheckedChanged but
            // not Click, so this does not run chkbxSelectall_Click again.
            CheckBox chkbox = (CheckBox)sender;
            if(chkbox.Checked == false)
            {
                this.chkbxSelectall.Checked = false;
            }
            else
            {
                bool IsAllTrue = true;
                foreach(CheckBox chkbx in FormCheckBoxes)
                {
                    if(chkbx.Checked == false)
                    {
                        IsAllTrue = false;
                        break;
                    }
                }
                if(IsAllTrue)
                    this.chkbxSelectall.Checked = true;
            }
        }

        /// <summary>
        /// Click is raised after the box has toggled itself, so Checked already holds the new
        /// state. Each assignment below raises the shared handler: when checking, only the last box
        /// makes every box true and keeps select-all checked; when clearing, the handler sets
        /// select-all to false, which it already is.
        /// </summary>
        private void chkbxSelectall_Click(object sender, EventArgs e)
        {
            if(this.chkbxSelectall.Checked)
            {
                foreach (CheckBox chkbx in FormCheckBoxes)
                {
                    chkbx.Checked = true;
                }
            }
            else
            {
                foreach (CheckBox chkbx in FormCheckBoxes)
                {
                    chkbx.Checked = false;
                }
            }
        }
    }
}
