using System;
using System.Runtime.InteropServices;

//This file is for the definitions of manual typelib of VCProjectEngine
//Visual Studio 2010 and later releases.
namespace Microsoft.VisualStudio.VCProjectEngine
{
	/// <summary>
	/// Only the members this extension calls are declared; calls go by DispId, so member order here
	/// does not matter.
	/// </summary>
	[Guid("E079977A-E4BD-4B92-8DD6-2DC1D170172C")]
	[ComImport]
	[TypeIdentifier]
	public interface VCFileConfiguration
	{
		object Tool
		{
			[DispId(500)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
			[DispId(500)]
			[param: In]
			[param: MarshalAs(UnmanagedType.IDispatch)]
			set;
		}
		object File
		{
			[DispId(502)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}
		/// <summary>
		/// Expands project macros in bstrIn against this file's configuration and returns the
		/// resulting string.
		/// </summary>
		[DispId(513)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Evaluate([In, MarshalAs(UnmanagedType.BStr)] string bstrIn);
    }
}
