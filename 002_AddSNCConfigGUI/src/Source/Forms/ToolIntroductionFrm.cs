/*
 * The first wizard page, which Main shows modally. Its constructor builds the solution-selection
 * page once and passes itself as that page's previous form. On Load the captions are filled from
 * resources, the Previous button is hidden and the form is centred on the screen. Next opens the
 * solution-selection page modally and clears the base class flag after it closes.
 */
namespace AddSNCConfig_GUI.Source.Forms
{
    using AddSNCConfig_GUI;
    using AddSNCConfig_GUI.Properties;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// GCC->SNC Migration tool introduction window. The user starts the migration process here.
    /// </summary>    
    public class ToolIntroductionFrm : WizardTemplateFrm
    {
        private System.ComponentModel.IContainer components;

        #region Controls
        /// <summary>
        /// Display the labels of the form from resource.
        /// </summary>
        private System.Windows.Forms.Label lblSubtitle;
        private System.Windows.Forms.Label lblIntroText1;
        private System.Windows.Forms.Label lblIntroText2;
        private System.Windows.Forms.Label lblBodyText3;
        private System.Windows.Forms.Label lblBodyText4;
        #endregion

        /// <summary>
        /// Built once in the constructor, so each Next click reopens the same instance.
        /// </summary>
        private SelectSolutionFrm NextForm;

        /// <summary>
        /// The welcome form for the GCC->SNC migration tool.
        /// </summary>
        public ToolIntroductionFrm()
        {
            // Required for Windows Designer Support
            InitializeComponent();

            //Form Initializations
            NextForm = new SelectSolutionFrm(this);
           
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolIntroductionFrm));
            this.lblSubtitle = new System.Windows.Forms.Label();
            this.lblIntroText1 = new System.Windows.Forms.Label();
            this.lblIntroText2 = new System.Windows.Forms.Label();
            this.lblBodyText3 = new System.Windows.Forms.Label();
            this.lblBodyText4 = new System.Windows.Forms.Label();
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
            this.lblSubtitle.TabIndex = 7;
            this.lblSubtitle.Text = "SubtitleText";
            // 
            // lblIntroText1
            // 
            this.lblIntroText1.BackColor = System.Drawing.Color.Transparent;
            this.lblIntroText1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIntroText1.Location = new System.Drawing.Point(180, 142);
            this.lblIntroText1.Margin = new System.Windows.Forms.Padding(3, 25, 3, 0);
            this.lblIntroText1.Name = "lblIntroText1";
            this.lblIntroText1.Size = new System.Drawing.Size(502, 82);
            this.lblIntroText1.TabIndex = 9;
            this.lblIntroText1.Text = "Bodytext1";
            // 
            // lblIntroText2
            // 
            this.lblIntroText2.BackColor = System.Drawing.Color.Transparent;
            this.lblIntroText2.CausesValidation = false;
            this.lblIntroText2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIntroText2.Location = new System.Drawing.Point(181, 226);
            this.lblIntroText2.Margin = new System.Windows.Forms.Padding(3, 100, 3, 0);
            this.lblIntroText2.Name = "lblIntroText2";
            this.lblIntroText2.Size = new System.Drawing.Size(501, 71);
            this.lblIntroText2.TabIndex = 10;
            this.lblIntroText2.Text = "BodyTest2";
            // 
            // lblBodyText3
            // 
            this.lblBodyText3.BackColor = System.Drawing.Color.Transparent;
            this.lblBodyText3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBodyText3.Location = new System.Drawing.Point(181, 297);
            this.lblBodyText3.Name = "lblBodyText3";
            this.lblBodyText3.Size = new System.Drawing.Size(501, 70);
            this.lblBodyText3.TabIndex = 11;
            this.lblBodyText3.Text = "BodyText3";
            // 
            // lblBodyText4
            // 
            this.lblBodyText4.AutoSize = true;
            this.lblBodyText4.BackColor = System.Drawing.Color.Transparent;
            this.lblBodyText4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBodyText4.Location = new System.Drawing.Point(181, 368);
            this.lblBodyText4.Name = "lblBodyText4";
            this.lblBodyText4.Size = new System.Drawing.Size(63, 15);
            this.lblBodyText4.TabIndex = 12;
            this.lblBodyText4.Text = "bodyText4";
            // 
            // ToolIntroductionFrm
            // 
            this.ClientSize = new System.Drawing.Size(692, 516);
            this.Controls.Add(this.lblBodyText4);
            this.Controls.Add(this.lblBodyText3);
            this.Controls.Add(this.lblIntroText2);
            this.Controls.Add(this.lblIntroText1);
            this.Controls.Add(this.lblSubtitle);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ToolIntroductionFrm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "GCC/SNC Migration Tool";
            this.Load += new System.EventHandler(this.FrmToolIntroduction_Load);
            this.Controls.SetChildIndex(this.lblTitle, 0);
            this.Controls.SetChildIndex(this.lblSubtitle, 0);
            this.Controls.SetChildIndex(this.lblIntroText1, 0);
            this.Controls.SetChildIndex(this.lblIntroText2, 0);
            this.Controls.SetChildIndex(this.lblBodyText3, 0);
            this.Controls.SetChildIndex(this.lblBodyText4, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region WIZARD TEMPLATE EVENT HANDLERS
        private void FrmToolIntroduction_Load(object sender, System.EventArgs e)
        {
            AssignControlLabels();
            // This is the first page, so there is nothing to go back to.
            HideButtonControl(WizardTemplateFrm.WizardPushButtons.Previous);
            CenterToScreen();
            this.Focus();
        }
        #endregion


        private void AssignControlLabels()
        {
            SetFormTitle(Resources.IntroTitle); 
            lblSubtitle.Text = Resources.IntroSubtitle;
            lblIntroText1.Text = Resources.IntroText1;
            lblIntroText2.Text = Resources.IntroText2;
            lblBodyText3.Text = Resources.IntroText3;
            lblBodyText4.Text = Resources.ClickNextToContinue;
        }

        /// <summary>
        /// ShowDialog blocks until the selection page closes, and only then is the flag reset.
        /// </summary>
        protected override void btnNext_Click(object sender, EventArgs e)
        {
            NextForm.ShowDialog();
            bPreviousPressed = false;
        }
    }
}
