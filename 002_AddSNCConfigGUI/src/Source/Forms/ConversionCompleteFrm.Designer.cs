namespace AddSNCConfig_GUI.Source.Forms
{
    partial class ConversionCompleteFrm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConversionCompleteFrm));
            this.lblSubtitle = new System.Windows.Forms.Label();
            this.lblSummary = new System.Windows.Forms.Label();
            this.lnklblLogLink = new System.Windows.Forms.LinkLabel();
            this.lblSummary2 = new System.Windows.Forms.Label();
            this.lblSummary3 = new System.Windows.Forms.Label();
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
            // lblSummary
            // 
            this.lblSummary.BackColor = System.Drawing.Color.Transparent;
            this.lblSummary.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSummary.Location = new System.Drawing.Point(180, 158);
            this.lblSummary.Name = "lblSummary";
            this.lblSummary.Size = new System.Drawing.Size(502, 50);
            this.lblSummary.TabIndex = 37;
            this.lblSummary.Text = "Summary";
            // 
            // lnklblLogLink
            // 
            this.lnklblLogLink.BackColor = System.Drawing.Color.Transparent;
            this.lnklblLogLink.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lnklblLogLink.Location = new System.Drawing.Point(180, 322);
            this.lnklblLogLink.Name = "lnklblLogLink";
            this.lnklblLogLink.Size = new System.Drawing.Size(329, 65);
            this.lnklblLogLink.TabIndex = 38;
            this.lnklblLogLink.TabStop = true;
            this.lnklblLogLink.Text = "LinkToLogFile";
            this.lnklblLogLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnklblLogLink_LinkClicked);
            // 
            // lblSummary2
            // 
            this.lblSummary2.BackColor = System.Drawing.Color.Transparent;
            this.lblSummary2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSummary2.Location = new System.Drawing.Point(180, 213);
            this.lblSummary2.Name = "lblSummary2";
            this.lblSummary2.Size = new System.Drawing.Size(502, 41);
            this.lblSummary2.TabIndex = 39;
            this.lblSummary2.Text = "Summary2";
            // 
            // lblSummary3
            // 
            this.lblSummary3.BackColor = System.Drawing.Color.Transparent;
            this.lblSummary3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSummary3.Location = new System.Drawing.Point(180, 268);
            this.lblSummary3.Name = "lblSummary3";
            this.lblSummary3.Size = new System.Drawing.Size(502, 50);
            this.lblSummary3.TabIndex = 40;
            this.lblSummary3.Text = "Summary3";
            // 
            // ConversionCompleteFrm
            // 
            this.ClientSize = new System.Drawing.Size(692, 516);
            this.Controls.Add(this.lblSummary3);
            this.Controls.Add(this.lblSummary2);
            this.Controls.Add(this.lnklblLogLink);
            this.Controls.Add(this.lblSummary);
            this.Controls.Add(this.lblSubtitle);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConversionCompleteFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ConversionCompleteFrm";
            this.Load += new System.EventHandler(this.ConversionCompleteFrm_Load);
            this.Controls.SetChildIndex(this.lblTitle, 0);
            this.Controls.SetChildIndex(this.lblSubtitle, 0);
            this.Controls.SetChildIndex(this.lblSummary, 0);
            this.Controls.SetChildIndex(this.lnklblLogLink, 0);
            this.Controls.SetChildIndex(this.lblSummary2, 0);
            this.Controls.SetChildIndex(this.lblSummary3, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblSubtitle;
        private System.Windows.Forms.Label lblSummary;
        private System.Windows.Forms.LinkLabel lnklblLogLink;
        private System.Windows.Forms.Label lblSummary2;
        private System.Windows.Forms.Label lblSummary3;
    }
}
