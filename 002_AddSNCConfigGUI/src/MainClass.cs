namespace AddSNCConfig_GUI
{
    using AddSNCConfig_GUI.Source.Forms;
    using System;
    using System.Windows.Forms;
    using System.Threading;
    using System.Globalization;

    /// <summary>
    /// GCC->SNC Migration Tool
    /// </summary>
    public class MainClass
    {
        [STAThread]
        static void Main()
        {
            //Set a handler for global exceptions.
            Application.ThreadException += new ThreadExceptionEventHandler(OnGUIException);
            //Set the UI language from the environment variable, if it names a known language
            string lstrEnvVar = System.Environment.GetEnvironmentVariable("SN_LANG");
            // An unset variable or any value other than Japanese or English keeps the system's UI
            // culture.
            if (lstrEnvVar != null)
            {
                // Uppercased with a fixed culture so the comparison does not depend on the user's
                // locale.
                if (lstrEnvVar.ToUpper(new CultureInfo("en-US")) == "JAPANESE")
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja");
                else if (lstrEnvVar.ToUpper(new CultureInfo("en-US")) == "ENGLISH")
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            }
            Application.EnableVisualStyles();
            Application.DoEvents();
            ToolIntroductionFrm Form1 = new ToolIntroductionFrm();
            Form1.ShowDialog();
        }

        /// <summary>
        /// Global exception handler, prompts a message box for any unhandled exception.
        /// </summary>
        /// <param name="sender">form object</param>
        /// <param name="t">event arguements</param>
        private static void OnGUIException(object sender, ThreadExceptionEventArgs t)
        {

            // Only the exception message is shown, then the whole application exits.
            MessageBox.Show(null, Properties.Resources.FatalError + t.Exception.Message, Properties.Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            WizardTemplateFrm.bEndWizard = true;
            Application.Exit();
        }
    }
}
