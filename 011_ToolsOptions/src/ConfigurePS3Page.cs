/*
 * Shows one check box that mirrors a numeric "Disable V2 Debugger BPs" flag kept under a
 * per-target subkey of the product's registry settings. The host calls OnAfterCreated, which loads
 * the flag into the box through SetupDialog. OnOK writes the box back as 1 or 0. Reads look in the
 * current-user hive first and fall back to the local-machine hive. Writes go only to the
 * current-user hive, creating the key if needed. OnHelp, GetProperties and OnCancel do nothing, so
 * cancelling leaves the registry untouched.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using EnvDTE;

namespace ToolsOptions
{
    public class ConfigurePS3Page : System.Windows.Forms.UserControl, EnvDTE.IDTToolsOptionsPage
	{
        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.CheckBox cbDisableBps;
        private System.Windows.Forms.GroupBox groupBox1;


        //===============================================//
        public ConfigurePS3Page()
		{
            ////
            /// Required for Win Form Designer support
            //
			InitializeComponent();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurePS3Page));
            this.cbDisableBps = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // cbDisableBps
            // 
            resources.ApplyResources(this.cbDisableBps, "cbDisableBps");
            this.cbDisableBps.Name = "cbDisableBps";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // ConfigurePS3Page
            // 
            this.Controls.Add(this.cbDisableBps);
            this.Controls.Add(this.groupBox1);
            this.Name = "ConfigurePS3Page";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }


        //===============================================//
        protected void SetupDialog()
        {
            // Stays unchecked when neither hive holds the value.
            bool state = false;
            object value = GetVsiSetting("Disable V2 Debugger BPs", "Target Info\\PS3");

            if (value != null)
            {
                // Any nonzero number counts as set, so a stored "2" checks the box. Text that
                // isn't a number makes Convert.ToInt32 throw.
                if ((Convert.ToInt32(value.ToString()) != 0))
                {
                    state = true;
                }
            }

            cbDisableBps.Checked = state;
        }


        /////////////////////////////////////////////////
        public void OnHelp()
        {
        }


        //===============================================//
        public void OnOK()
        {
            // The current-user hive is read first by GetVsiSetting, so this value shadows any
            // machine-wide one on the next load.
            SetVsiSetting("Disable V2 Debugger BPs", cbDisableBps.Checked ? 1 : 0, "Target Info\\PS3");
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
            // Loads the registry value into the check box once the host has created the page.
            SetupDialog();
        }


        //===============================================//
        protected object GetVsiSetting(string Name)
        {
            // An empty subkey reads straight from the settings root key.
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
                subkey = "\\" + SubKey;
            }

            //---- check for the user key -----------//
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\PriveTra\\ProDG VSI.NET" + subkey);

            // OpenSubKey returns null for an absent key, so a missing user key falls through to
            // the machine key.
            if (null != rk)
            {
                object value = rk.GetValue(Name);
                rk.Close();

                // A user key that exists but lacks the value also falls through to the machine
                // key.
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

        //===============================================//
        protected void SetVsiSetting(string Name, object Value, string SubKey)
        {
            string subkey = "";

            //---- protect the end of the subkey name --//
            if (0 < SubKey.Length)
            {
                subkey = "\\" + SubKey;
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


    }
}
