using System;
using System.Runtime.InteropServices;

//This file is for the definitions of manual typelib of VCProjectEngine
//Visual Studio 2010 and later releases.
namespace Microsoft.VisualStudio.VCProjectEngine
{
	/// <summary>
	/// Inherits VCProjectItem, so its members are reachable alongside these.
	/// </summary>
	[Guid("885C172E-5B7A-43B9-8AD0-697F48233772")]
	[ComImport]
	[TypeIdentifier]
	public interface VCProject : VCProjectItem
	{
		string ProjectDirectory
		{
		    [DispId(802)]
		    [return: MarshalAs(UnmanagedType.BStr)]
		    get;
		}

		/// <summary>
		/// Returned as IDispatch; callers must enumerate or cast it themselves.
		/// </summary>
		object Configurations
		{
		    [DispId(808)]
		    [return: MarshalAs(UnmanagedType.IDispatch)]
		    get;
		}
    }
}
