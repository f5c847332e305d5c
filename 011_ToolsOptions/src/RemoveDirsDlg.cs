/*
 * A fixed-size modal dialog that lists the given directories and asks whether to remove them. Yes,
 * or Enter through AcceptButton, runs the click handler that sets DeleteDirs; No or Escape leaves
 * it false.
 */
using System.Collections;
using System.Windows.Forms;

namespace ToolsOptions
{
    /// <summary>
    /// Lists the directories that were not found and asks whether to remove them; DeleteDirs is
    /// true when the user answers Yes.
    /// </summary>
    public class RemoveDirsDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lbQuestion;
        private System.Windows.Forms.ListBox lbDirs;
        private System.Windows.Forms.Button btYes;
        private System.Windows.Forms.Button btNo;

        public bool DeleteDirs = false;

        public RemoveDirsDlg(ArrayList Dirs)
        {
            InitializeComponent();

            // Each item is added as given, and the list box shows its ToString().
            foreach (object dir in Dirs)
                lbDirs.Items.Add(dir);
        }

        private void InitializeComponent()
        {
            this.lbQuestion = new System.Windows.Forms.Label();
            this.lbDirs = new System.Windows.Forms.ListBox();
            this.btYes = new System.Windows.Forms.Button();
            this.btNo = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.lbQuestion.Location = new System.Drawing.Point(12, 9);
            this.lbQuestion.Size = new System.Drawing.Size(400, 32);
            this.lbQuestion.Name = "lbQuestion";
            this.lbQuestion.Text = "The following directories were not found. Remove them from the list?";

            this.lbDirs.Location = new System.Drawing.Point(12, 44);
            this.lbDirs.Size = new System.Drawing.Size(400, 108);
            this.lbDirs.Name = "lbDirs";
            this.lbDirs.HorizontalScrollbar = true;

            this.btYes.Location = new System.Drawing.Point(256, 162);
            this.btYes.Size = new System.Drawing.Size(75, 23);
            this.btYes.Name = "btYes";
            this.btYes.Text = "&Yes";
            this.btYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btYes.Click += new System.EventHandler(this.btYes_Click);

            this.btNo.Location = new System.Drawing.Point(337, 162);
            this.btNo.Size = new System.Drawing.Size(75, 23);
            this.btNo.Name = "btNo";
            this.btNo.Text = "&No";
            this.btNo.DialogResult = System.Windows.Forms.DialogResult.No;

            this.AcceptButton = this.btYes;
            this.CancelButton = this.btNo;
            this.ClientSize = new System.Drawing.Size(424, 197);
            this.Controls.Add(this.lbQuestion);
            this.Controls.Add(this.lbDirs);
            this.Controls.Add(this.btYes);
            this.Controls.Add(this.btNo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Name = "RemoveDirsDlg";
            this.Text = "Directories not found";
            this.ResumeLayout(false);
        }

        private void btYes_Click(object sender, System.EventArgs e)
        {
            DeleteDirs = true;
        }
    }
}
