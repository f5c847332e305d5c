/*
 * Shows a Yes/No/Cancel question dialog with a question icon and a "don't show again" check box.
 * Each button's Click handler stores its answer in DialogResult and closes the form. The caller
 * reads that result and, separately, DontShowAgain.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace BrineRel
{
    public class PromptFixDeprecated : Form
    {
        private System.ComponentModel.IContainer components;
        private Panel panelicon;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox cbAgain;
        private System.Windows.Forms.Button bnNo;
        private System.Windows.Forms.Button bnYes;
        private System.Windows.Forms.Label label2;
        private Button bnCancel;
        private Icon icon = SystemIcons.Question;


        public PromptFixDeprecated()
        {
            InitializeComponent();
        }

        public bool DontShowAgain
        {
            get
            {
                return this.cbAgain.Checked;
            }
        }

        private void bnYes_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }

        private void bnNo_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.No;
            this.Close();
        }

        private void bnCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Initialisation

        /// <summary>
        /// Texts, positions and sizes come from the form's resources, keyed by each control's name.
        /// A MaximumSize height of 0 leaves the labels' height unlimited while capping their width.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PromptFixDeprecated));
            this.panelicon = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.cbAgain = new System.Windows.Forms.CheckBox();
            this.bnNo = new System.Windows.Forms.Button();
            this.bnYes = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.bnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // panelicon
            // 
            resources.ApplyResources(this.panelicon, "panelicon");
            this.panelicon.BackColor = System.Drawing.Color.Transparent;
            this.panelicon.Name = "panelicon";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.MaximumSize = new System.Drawing.Size(346, 0);
            this.label1.Name = "label1";
            // 
            // cbAgain
            // 
            resources.ApplyResources(this.cbAgain, "cbAgain");
            this.cbAgain.Name = "cbAgain";
            this.cbAgain.UseVisualStyleBackColor = true;
            // 
            // bnNo
            // 
            resources.ApplyResources(this.bnNo, "bnNo");
            this.bnNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bnNo.Name = "bnNo";
            this.bnNo.UseVisualStyleBackColor = true;
            this.bnNo.Click += new System.EventHandler(this.bnNo_Click);
            // 
            // bnYes
            // 
            resources.ApplyResources(this.bnYes, "bnYes");
            this.bnYes.Name = "bnYes";
            this.bnYes.UseVisualStyleBackColor = true;
            this.bnYes.Click += new System.EventHandler(this.bnYes_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.MaximumSize = new System.Drawing.Size(400, 0);
            this.label2.Name = "label2";
            // 
            // bnCancel
            // 
            resources.ApplyResources(this.bnCancel, "bnCancel");
            this.bnCancel.Name = "bnCancel";
            this.bnCancel.UseVisualStyleBackColor = true;
            this.bnCancel.Click += new System.EventHandler(this.bnCancel_Click);
            // 
            // PromptFixDeprecated
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bnCancel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panelicon);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbAgain);
            this.Controls.Add(this.bnNo);
            this.Controls.Add(this.bnYes);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PromptFixDeprecated";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The icon is drawn over the transparent panelicon, filling its bounds. With no icon the
        /// method returns early, so base painting and Paint handlers are skipped as well.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (icon == null)
            {
                return;
            }
            base.OnPaint(e);
            e.Graphics.DrawIcon(icon, new Rectangle(panelicon.Location, panelicon.Size));
        }

    }
}
