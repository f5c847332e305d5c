namespace AddSNCConfig_GUI.Source.Forms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Base of every wizard page: the title, the background image and the Back/Next/Cancel
    /// buttons at the bottom right. Each page opens the next one modally from its Next handler.
    /// </summary>
    public class WizardTemplateFrm : Form
    {
        public enum WizardPushButtons
        {
            Previous,
            Next,
            Cancel
        }

        /// <summary>Set by a page that is left through its Back button.</summary>
        public static bool bPreviousPressed = false;

        /// <summary>Set by Cancel or Finish: every open page closes and the program ends.</summary>
        public static bool bEndWizard = false;

        private static System.Collections.ArrayList undisposedPages = new System.Collections.ArrayList();

        protected Label lblTitle;
        private Button btnPrevious;
        private Button btnNext;
        private Button btnCancel;

        public WizardTemplateFrm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.btnPrevious = new Button();
            this.btnNext = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.BackColor = Color.Transparent;
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new Point(179, 40);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(503, 50);
            this.lblTitle.Text = "Title";
            // 
            // btnPrevious
            // 
            this.btnPrevious.Location = new Point(430, 481);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.Size = new Size(80, 24);
            this.btnPrevious.TabIndex = 100;
            this.btnPrevious.Text = "< Back";
            this.btnPrevious.Click += new EventHandler(this.OnPreviousButton);
            // 
            // btnNext
            // 
            this.btnNext.Location = new Point(514, 481);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(80, 24);
            this.btnNext.TabIndex = 101;
            this.btnNext.Text = "Next >";
            this.btnNext.Click += new EventHandler(this.OnNextButton);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(602, 481);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 24);
            this.btnCancel.TabIndex = 102;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.OnCancelButton);
            // 
            // WizardTemplateFrm
            // 
            this.BackgroundImage = global::AddSNCConfig_GUI.Properties.Resources.NewWizardBackImage;
            this.ClientSize = new Size(692, 516);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnPrevious);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardTemplateFrm";
            this.Text = global::AddSNCConfig_GUI.Properties.Resources.ApplicationTitle;
            this.ResumeLayout(false);
        }

        public void SetFormTitle(string strTitle)
        {
            lblTitle.Text = strTitle;
            this.Text = global::AddSNCConfig_GUI.Properties.Resources.ApplicationTitle + " - " + strTitle;
        }

        public void HideButtonControl(WizardPushButtons button)
        {
            GetButton(button).Visible = false;
        }

        public void RenameButtonCtrl(WizardPushButtons button, string strCaption)
        {
            GetButton(button).Text = strCaption;
        }

        private Button GetButton(WizardPushButtons button)
        {
            switch (button)
            {
                case WizardPushButtons.Previous:
                    return btnPrevious;
                case WizardPushButtons.Next:
                    return btnNext;
                default:
                    return btnCancel;
            }
        }

        protected virtual void btnNext_Click(object sender, EventArgs e)
        {
        }

        protected virtual void btnPrevious_Click(object sender, EventArgs e)
        {
        }

        protected virtual void btnCancel_Click(object sender, EventArgs e)
        {
            bEndWizard = true;
            Application.Exit();
        }

        // The pages open the next page with ShowDialog from these handlers, so a handler returns
        // when the pages after it have closed.
        private void OnNextButton(object sender, EventArgs e)
        {
            btnNext_Click(sender, e);
            AfterButton();
        }

        private void OnPreviousButton(object sender, EventArgs e)
        {
            btnPrevious_Click(sender, e);
            AfterButton();
        }

        private void OnCancelButton(object sender, EventArgs e)
        {
            btnCancel_Click(sender, e);
        }

        private void AfterButton()
        {
            if (bEndWizard)
            {
                // The pages after this one have left their loops by now.
                foreach (WizardTemplateFrm page in (WizardTemplateFrm[])undisposedPages.ToArray(typeof(WizardTemplateFrm)))
                {
                    if (!page.Modal)
                    {
                        undisposedPages.Remove(page);
                        page.Dispose();
                    }
                }
            }
            else if (!this.IsDisposed && this.Visible)
                this.Enabled = true;
        }

        /// <summary>
        /// Application.Exit closes and disposes every page. Under Mono a page disposed while its
        /// own modal loop runs never leaves that loop, and the program hangs: such a page is
        /// disposed only once its loop has seen it closed and ended.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (bEndWizard && this.Modal)
            {
                undisposedPages.Add(this);
                return;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A page hidden while a later page was modal can come back disabled when it is shown
        /// again (Mono); a page shown is always usable.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (this.Visible)
                this.Enabled = true;
            base.OnVisibleChanged(e);
        }
    }
}
