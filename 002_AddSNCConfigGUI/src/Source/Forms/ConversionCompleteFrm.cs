/*
 * Final wizard page: when loaded it writes the progress messages collected during conversion to a
 * text log beside the solution and shows that log's path as a clickable link. It also fills its
 * labels from resources, turns the Cancel button into Finish and hides Next and Previous so the
 * only way on is to finish. It hides the options form that opened it, and Finish ends the whole
 * application.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

namespace AddSNCConfig_GUI.Source.Forms
{
    //---------------------------------------------------------------------------------
    public partial class ConversionCompleteFrm : WizardTemplateFrm
    {
        /// <summary>
        /// Hidden once this page loads, so only this page stays on screen.
        /// </summary>
        private ConversionOptionsFrm PreviousForm = null;
        private string strSolutionFilePath;
        private ArrayList ArrProgressDetails = new ArrayList();

        //---------------------------------------------------------------------------------
        public ConversionCompleteFrm(string strSolution, ArrayList ArrConvertReport, ConversionOptionsFrm PreviousFrm)
        {
            if (PreviousFrm != null)
                PreviousForm = PreviousFrm;

            InitializeComponent();

            strSolutionFilePath = strSolution;
            ArrProgressDetails = ArrConvertReport;
        }

        //---------------------------------------------------------------------------------
        private void ConversionCompleteFrm_Load(object sender, EventArgs e)
        {
            // Labels must be filled before the form becomes visible; this call also writes the log
            // file.
            AssignControlLabels();

            CenterToParent();
            this.Visible = true;
            this.Focus();

            PreviousForm.Hide();
        }

        //---------------------------------------------------------------------------------
        private void AssignControlLabels()
        {
            lblSummary.Text = Properties.Resources.ConversionCompleteText1;
            lblSummary2.Text = Properties.Resources.ConversionCompleteText2;
            lblSummary3.Text = Properties.Resources.ConversionCompleteText3;
            lblSubtitle.Text = Properties.Resources.ConversionCompleteSubtitle;
            SetFormTitle(Properties.Resources.ConversionCompleteTitle);
            // Shows the full path of the log just written; the link handler later opens whatever
            // this text holds.
            lnklblLogLink.Text = CreateLogFile();
            RenameButtonCtrl(WizardPushButtons.Cancel, Properties.Resources.FinishButtonCaption);

            HideButtonControl(WizardPushButtons.Next);
            HideButtonControl(WizardPushButtons.Previous);
        }

        //---------------------------------------------------------------------------------
        private string CreateLogFile()
        {
            // Builds the log path from the solution path, e.g. "D:\proj\Demo.sln" gives
            // "D:\proj\Demo_conversion_log.txt".
            string strLogFile = Path.GetDirectoryName(strSolutionFilePath) + "\\" + Path.GetFileNameWithoutExtension(strSolutionFilePath) + "_conversion_log.txt";

            // Every report entry must be a string, or this conversion throws.
            String[] myConvertArrProgrss = (String[])ArrProgressDetails.ToArray(typeof(string));

            StreamWriter writer = new StreamWriter(strLogFile);

            foreach (string myConvertProcess in myConvertArrProgrss)
            {
                // Each message gets its own CRLF-terminated line, in the order it was reported.
                writer.Write(myConvertProcess + "\r\n");
            }
            writer.Close();
            return strLogFile;
        }

        //---------------------------------------------------------------------------------
        protected override void btnCancel_Click(object sender, EventArgs e)
        {
            // Marks the wizard as ended before Application.Exit closes every open form.
            bEndWizard = true;

            Application.Exit();
            this.Dispose();
        }

        //---------------------------------------------------------------------------------
        private void lnklblLogLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link text is the log file path, so starting it opens the log with the program
            // the shell associates with .txt files.
            System.Diagnostics.ProcessStartInfo infoProcess = new System.Diagnostics.ProcessStartInfo(((LinkLabel)sender).Text);
            System.Diagnostics.Process.Start(infoProcess);
        }
    }
}
