namespace AddSNCConfig_GUI.Source.Forms
{
    partial class SelectConfigurationsFrm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectConfigurationsFrm));
            this.lblSubtitle = new System.Windows.Forms.Label();
            this.lstvConfig = new System.Windows.Forms.ListView();
            this.colConvertHeader = new System.Windows.Forms.ColumnHeader();
            this.colProjectHeader = new System.Windows.Forms.ColumnHeader();
            this.colConfigHeader = new System.Windows.Forms.ColumnHeader();
            this.chkRemoveOldSncConfigs = new System.Windows.Forms.CheckBox();
            this.lblInstructions1 = new System.Windows.Forms.Label();
            this.lblInstructions2 = new System.Windows.Forms.Label();
            this.chkSelectAllConfigs = new System.Windows.Forms.CheckBox();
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
            this.lblSubtitle.TabIndex = 34;
            this.lblSubtitle.Text = "SubtitleText";
            // 
            // lstvConfig
            // 
            this.lstvConfig.CheckBoxes = true;
            this.lstvConfig.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colConvertHeader,
            this.colProjectHeader,
            this.colConfigHeader});
            this.lstvConfig.Font = new System.Drawing.Font("Arial", 9.75F);
            this.lstvConfig.GridLines = true;
            this.lstvConfig.Location = new System.Drawing.Point(183, 211);
            this.lstvConfig.MultiSelect = false;
            this.lstvConfig.Name = "lstvConfig";
            this.lstvConfig.Size = new System.Drawing.Size(499, 204);
            this.lstvConfig.TabIndex = 1;
            this.lstvConfig.UseCompatibleStateImageBehavior = false;
            this.lstvConfig.View = System.Windows.Forms.View.Details;
            this.lstvConfig.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lstvConfig_ItemChecked);
            // 
            // colConvertHeader
            // 
            this.colConvertHeader.Width = 55;
            // 
            // colProjectHeader
            // 
            this.colProjectHeader.Width = 222;
            // 
            // colConfigHeader
            // 
            this.colConfigHeader.Width = 200;
            // 
            // chkRemoveOldSncConfigs
            // 
            this.chkRemoveOldSncConfigs.AutoSize = true;
            this.chkRemoveOldSncConfigs.BackColor = System.Drawing.Color.Transparent;
            this.chkRemoveOldSncConfigs.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkRemoveOldSncConfigs.Location = new System.Drawing.Point(183, 445);
            this.chkRemoveOldSncConfigs.Name = "chkRemoveOldSncConfigs";
            this.chkRemoveOldSncConfigs.Size = new System.Drawing.Size(172, 19);
            this.chkRemoveOldSncConfigs.TabIndex = 2;
            this.chkRemoveOldSncConfigs.Text = "chkRemoveOldSncConfigs";
            this.chkRemoveOldSncConfigs.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkRemoveOldSncConfigs.UseVisualStyleBackColor = false;
            this.chkRemoveOldSncConfigs.CheckedChanged += new System.EventHandler(this.chkRemoveOldSncConfigs_CheckedChanged);
            // 
            // lblInstructions1
            // 
            this.lblInstructions1.BackColor = System.Drawing.Color.Transparent;
            this.lblInstructions1.Location = new System.Drawing.Point(180, 130);
            this.lblInstructions1.MaximumSize = new System.Drawing.Size(502, 43);
            this.lblInstructions1.Name = "lblInstructions1";
            this.lblInstructions1.Size = new System.Drawing.Size(502, 43);
            this.lblInstructions1.TabIndex = 35;
            this.lblInstructions1.Text = "Instructions1";
            this.lblInstructions1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblInstructions2
            // 
            this.lblInstructions2.BackColor = System.Drawing.Color.Transparent;
            this.lblInstructions2.Location = new System.Drawing.Point(180, 173);
            this.lblInstructions2.MaximumSize = new System.Drawing.Size(502, 35);
            this.lblInstructions2.Name = "lblInstructions2";
            this.lblInstructions2.Size = new System.Drawing.Size(502, 35);
            this.lblInstructions2.TabIndex = 36;
            this.lblInstructions2.Text = "Instructions2";
            this.lblInstructions2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkSelectAllConfigs
            // 
            this.chkSelectAllConfigs.AutoSize = true;
            this.chkSelectAllConfigs.BackColor = System.Drawing.Color.Transparent;
            this.chkSelectAllConfigs.Location = new System.Drawing.Point(183, 422);
            this.chkSelectAllConfigs.Name = "chkSelectAllConfigs";
            this.chkSelectAllConfigs.Size = new System.Drawing.Size(69, 17);
            this.chkSelectAllConfigs.TabIndex = 37;
            this.chkSelectAllConfigs.Text = "Select all";
            this.chkSelectAllConfigs.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkSelectAllConfigs.UseVisualStyleBackColor = false;
            this.chkSelectAllConfigs.Click += new System.EventHandler(this.chkSelectAllConfigs_Click);
            // 
            // SelectConfigurationsFrm
            // 
            this.ClientSize = new System.Drawing.Size(692, 516);
            this.Controls.Add(this.lstvConfig);
            this.Controls.Add(this.chkSelectAllConfigs);
            this.Controls.Add(this.lblInstructions2);
            this.Controls.Add(this.lblInstructions1);
            this.Controls.Add(this.chkRemoveOldSncConfigs);
            this.Controls.Add(this.lblSubtitle);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SelectConfigurationsFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "frmSelectConfigurations";
            this.Load += new System.EventHandler(this.frmSelectConfigurations_Load);
            this.Controls.SetChildIndex(this.lblTitle, 0);
            this.Controls.SetChildIndex(this.lblSubtitle, 0);
            this.Controls.SetChildIndex(this.chkRemoveOldSncConfigs, 0);
            this.Controls.SetChildIndex(this.lblInstructions1, 0);
            this.Controls.SetChildIndex(this.lblInstructions2, 0);
            this.Controls.SetChildIndex(this.chkSelectAllConfigs, 0);
            this.Controls.SetChildIndex(this.lstvConfig, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblSubtitle;
        private System.Windows.Forms.ListView lstvConfig;
        private System.Windows.Forms.ColumnHeader colConvertHeader;
        private System.Windows.Forms.ColumnHeader colProjectHeader;
        private System.Windows.Forms.ColumnHeader colConfigHeader;
        private System.Windows.Forms.CheckBox chkRemoveOldSncConfigs;
        private System.Windows.Forms.Label lblInstructions1;
        private System.Windows.Forms.Label lblInstructions2;
        private System.Windows.Forms.CheckBox chkSelectAllConfigs;
    }
}
