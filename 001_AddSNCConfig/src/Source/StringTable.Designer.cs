namespace AddSNCConfig.Source
{
	using System.Globalization;
	using System.Resources;

	/// <summary>
	/// Strongly-typed access to the localised strings of the string table.
	/// </summary>
	[System.Diagnostics.DebuggerNonUserCode]
	[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal class StringTable
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal StringTable()
		{
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager temp = new ResourceManager("AddSNCConfig.Source.StringTable", typeof(StringTable).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static string AddedConfiguration
		{
			get { return ResourceManager.GetString("AddedConfiguration", resourceCulture); }
		}

		internal static string CantFindGUIDError
		{
			get { return ResourceManager.GetString("CantFindGUIDError", resourceCulture); }
		}

		internal static string CantFindProjFile
		{
			get { return ResourceManager.GetString("CantFindProjFile", resourceCulture); }
		}

		internal static string CopyDeleteFileError
		{
			get { return ResourceManager.GetString("CopyDeleteFileError", resourceCulture); }
		}

		internal static string FatalError
		{
			get { return ResourceManager.GetString("FatalError", resourceCulture); }
		}

		internal static string FileIsReadOnlyError
		{
			get { return ResourceManager.GetString("FileIsReadOnlyError", resourceCulture); }
		}

		internal static string FixingUpProject
		{
			get { return ResourceManager.GetString("FixingUpProject", resourceCulture); }
		}

		internal static string InvalidSolutionConfiguration
		{
			get { return ResourceManager.GetString("InvalidSolutionConfiguration", resourceCulture); }
		}

		internal static string InvalidSwitchConversionDataFile
		{
			get { return ResourceManager.GetString("InvalidSwitchConversionDataFile", resourceCulture); }
		}

		internal static string NoProjectsFoundError
		{
			get { return ResourceManager.GetString("NoProjectsFoundError", resourceCulture); }
		}

		internal static string Restored
		{
			get { return ResourceManager.GetString("Restored", resourceCulture); }
		}

		internal static string SkippingExistingConfiguration
		{
			get { return ResourceManager.GetString("SkippingExistingConfiguration", resourceCulture); }
		}

		internal static string UnableToDetermineSolutionPlatform
		{
			get { return ResourceManager.GetString("UnableToDetermineSolutionPlatform", resourceCulture); }
		}

		internal static string UnknownGCCOptionWarning
		{
			get { return ResourceManager.GetString("UnknownGCCOptionWarning", resourceCulture); }
		}

		internal static string UnsupportedSolutionFileError
		{
			get { return ResourceManager.GetString("UnsupportedSolutionFileError", resourceCulture); }
		}
	}
}
