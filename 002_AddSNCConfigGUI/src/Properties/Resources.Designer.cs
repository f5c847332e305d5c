namespace AddSNCConfig_GUI.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly-typed access to the wizard's strings and images (Properties/Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new ResourceManager("AddSNCConfig_GUI.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap NewWizardBackImage
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("NewWizardBackImage", resourceCulture); }
        }

        internal static string AddMultiByteSwitch
        {
            get { return ResourceManager.GetString("AddMultiByteSwitch", resourceCulture); }
        }

        internal static string AllFilesFilter
        {
            get { return ResourceManager.GetString("AllFilesFilter", resourceCulture); }
        }

        internal static string ApplicationTitle
        {
            get { return ResourceManager.GetString("ApplicationTitle", resourceCulture); }
        }

        internal static string AskRemoveSncConfigs
        {
            get { return ResourceManager.GetString("AskRemoveSncConfigs", resourceCulture); }
        }

        internal static string BrowseButtonCaption
        {
            get { return ResourceManager.GetString("BrowseButtonCaption", resourceCulture); }
        }

        internal static string ClickConvertToContinue
        {
            get { return ResourceManager.GetString("ClickConvertToContinue", resourceCulture); }
        }

        internal static string ClickNextToContinue
        {
            get { return ResourceManager.GetString("ClickNextToContinue", resourceCulture); }
        }

        internal static string ConfigurationColumnHeader
        {
            get { return ResourceManager.GetString("ConfigurationColumnHeader", resourceCulture); }
        }

        internal static string ConversionCompleteSubtitle
        {
            get { return ResourceManager.GetString("ConversionCompleteSubtitle", resourceCulture); }
        }

        internal static string ConversionCompleteText1
        {
            get { return ResourceManager.GetString("ConversionCompleteText1", resourceCulture); }
        }

        internal static string ConversionCompleteText2
        {
            get { return ResourceManager.GetString("ConversionCompleteText2", resourceCulture); }
        }

        internal static string ConversionCompleteText3
        {
            get { return ResourceManager.GetString("ConversionCompleteText3", resourceCulture); }
        }

        internal static string ConversionCompleteTitle
        {
            get { return ResourceManager.GetString("ConversionCompleteTitle", resourceCulture); }
        }

        internal static string ConversionRadioGroup
        {
            get { return ResourceManager.GetString("ConversionRadioGroup", resourceCulture); }
        }

        internal static string ConvertAgainOptionCaption
        {
            get { return ResourceManager.GetString("ConvertAgainOptionCaption", resourceCulture); }
        }

        internal static string ConvertButtonCaption
        {
            get { return ResourceManager.GetString("ConvertButtonCaption", resourceCulture); }
        }

        internal static string ConvertColumnHeader
        {
            get { return ResourceManager.GetString("ConvertColumnHeader", resourceCulture); }
        }

        internal static string ConvertCompilerSwitchesRadioCaption
        {
            get { return ResourceManager.GetString("ConvertCompilerSwitchesRadioCaption", resourceCulture); }
        }

        internal static string ConvertLinkerSwitchesRadioCaption
        {
            get { return ResourceManager.GetString("ConvertLinkerSwitchesRadioCaption", resourceCulture); }
        }

        internal static string ConvertMakeFselfBuildStepRadioCaption
        {
            get { return ResourceManager.GetString("ConvertMakeFselfBuildStepRadioCaption", resourceCulture); }
        }

        internal static string ConvertMakeFselfBuildStepRadioToolTip
        {
            get { return ResourceManager.GetString("ConvertMakeFselfBuildStepRadioToolTip", resourceCulture); }
        }

        internal static string ConvertPrecompiledHeaderSettingsRadioCaption
        {
            get { return ResourceManager.GetString("ConvertPrecompiledHeaderSettingsRadioCaption", resourceCulture); }
        }

        internal static string ConvertPrecompiledHeadersRadioCaption
        {
            get { return ResourceManager.GetString("ConvertPrecompiledHeadersRadioCaption", resourceCulture); }
        }

        internal static string CopyUnknownSwitchesRadioCaption
        {
            get { return ResourceManager.GetString("CopyUnknownSwitchesRadioCaption", resourceCulture); }
        }

        internal static string CopyUnknownSwitchesRadioToolTip
        {
            get { return ResourceManager.GetString("CopyUnknownSwitchesRadioToolTip", resourceCulture); }
        }

        internal static string FatalError
        {
            get { return ResourceManager.GetString("FatalError", resourceCulture); }
        }

        internal static string FileIsReadOnlyError
        {
            get { return ResourceManager.GetString("FileIsReadOnlyError", resourceCulture); }
        }

        internal static string FileNotExistsError1
        {
            get { return ResourceManager.GetString("FileNotExistsError1", resourceCulture); }
        }

        internal static string FileNotExistsError2
        {
            get { return ResourceManager.GetString("FileNotExistsError2", resourceCulture); }
        }

        internal static string FinishButtonCaption
        {
            get { return ResourceManager.GetString("FinishButtonCaption", resourceCulture); }
        }

        internal static string IntroSubtitle
        {
            get { return ResourceManager.GetString("IntroSubtitle", resourceCulture); }
        }

        internal static string IntroText1
        {
            get { return ResourceManager.GetString("IntroText1", resourceCulture); }
        }

        internal static string IntroText2
        {
            get { return ResourceManager.GetString("IntroText2", resourceCulture); }
        }

        internal static string IntroText3
        {
            get { return ResourceManager.GetString("IntroText3", resourceCulture); }
        }

        internal static string IntroTitle
        {
            get { return ResourceManager.GetString("IntroTitle", resourceCulture); }
        }

        internal static string InvalidConfigurationSelectionError
        {
            get { return ResourceManager.GetString("InvalidConfigurationSelectionError", resourceCulture); }
        }

        internal static string InvalidSolutionError
        {
            get { return ResourceManager.GetString("InvalidSolutionError", resourceCulture); }
        }

        internal static string NoGccConfigsFound
        {
            get { return ResourceManager.GetString("NoGccConfigsFound", resourceCulture); }
        }

        internal static string OpenSolutionDialogTitle
        {
            get { return ResourceManager.GetString("OpenSolutionDialogTitle", resourceCulture); }
        }

        internal static string ProjectColumnHeader
        {
            get { return ResourceManager.GetString("ProjectColumnHeader", resourceCulture); }
        }

        internal static string ReadyToRestoreText
        {
            get { return ResourceManager.GetString("ReadyToRestoreText", resourceCulture); }
        }

        internal static string RemoveOldSncConfigs
        {
            get { return ResourceManager.GetString("RemoveOldSncConfigs", resourceCulture); }
        }

        internal static string RestoreButtonCaption
        {
            get { return ResourceManager.GetString("RestoreButtonCaption", resourceCulture); }
        }

        internal static string RestoreOptionCaption
        {
            get { return ResourceManager.GetString("RestoreOptionCaption", resourceCulture); }
        }

        internal static string RestoreProjectSubtitle
        {
            get { return ResourceManager.GetString("RestoreProjectSubtitle", resourceCulture); }
        }

        internal static string RestoreProjectTitle
        {
            get { return ResourceManager.GetString("RestoreProjectTitle", resourceCulture); }
        }

        internal static string RevertionCompleteSubtitle
        {
            get { return ResourceManager.GetString("RevertionCompleteSubtitle", resourceCulture); }
        }

        internal static string RevertionCompleteText1
        {
            get { return ResourceManager.GetString("RevertionCompleteText1", resourceCulture); }
        }

        internal static string RevertionCompleteText2
        {
            get { return ResourceManager.GetString("RevertionCompleteText2", resourceCulture); }
        }

        internal static string RevertionCompleteTitle
        {
            get { return ResourceManager.GetString("RevertionCompleteTitle", resourceCulture); }
        }

        internal static string SelectAll
        {
            get { return ResourceManager.GetString("SelectAll", resourceCulture); }
        }

        internal static string SelectConfigurationsInstructions1
        {
            get { return ResourceManager.GetString("SelectConfigurationsInstructions1", resourceCulture); }
        }

        internal static string SelectConfigurationsInstructions2
        {
            get { return ResourceManager.GetString("SelectConfigurationsInstructions2", resourceCulture); }
        }

        internal static string SelectConfigurationsTitle
        {
            get { return ResourceManager.GetString("SelectConfigurationsTitle", resourceCulture); }
        }

        internal static string SelectConversionOption
        {
            get { return ResourceManager.GetString("SelectConversionOption", resourceCulture); }
        }

        internal static string SelectConversionOptionsSubtitle
        {
            get { return ResourceManager.GetString("SelectConversionOptionsSubtitle", resourceCulture); }
        }

        internal static string SelectConversionOptionsText
        {
            get { return ResourceManager.GetString("SelectConversionOptionsText", resourceCulture); }
        }

        internal static string SelectConversionOptionsTitle
        {
            get { return ResourceManager.GetString("SelectConversionOptionsTitle", resourceCulture); }
        }

        internal static string SelectSolutionSubtitle
        {
            get { return ResourceManager.GetString("SelectSolutionSubtitle", resourceCulture); }
        }

        internal static string SelectSolutionTitle
        {
            get { return ResourceManager.GetString("SelectSolutionTitle", resourceCulture); }
        }

        internal static string SolutionFilesFilter
        {
            get { return ResourceManager.GetString("SolutionFilesFilter", resourceCulture); }
        }

        internal static string SpecifySolutionCaption
        {
            get { return ResourceManager.GetString("SpecifySolutionCaption", resourceCulture); }
        }

        internal static string UncheckReadOnlyCaption
        {
            get { return ResourceManager.GetString("UncheckReadOnlyCaption", resourceCulture); }
        }

        internal static string UncheckReadOnlyFilesCaption
        {
            get { return ResourceManager.GetString("UncheckReadOnlyFilesCaption", resourceCulture); }
        }

        internal static string UserOptionsSubtitle
        {
            get { return ResourceManager.GetString("UserOptionsSubtitle", resourceCulture); }
        }

        internal static string UserOptionsText
        {
            get { return ResourceManager.GetString("UserOptionsText", resourceCulture); }
        }

        internal static string UserOptionsTitle
        {
            get { return ResourceManager.GetString("UserOptionsTitle", resourceCulture); }
        }
    }
}
