using System;
using System.Runtime.InteropServices;
using System.Reflection;

//This file is for the definitions of manual typelib of VCProjectEngine
//Visual Studio 2010 and later releases.
namespace Microsoft.VisualStudio.VCProjectEngine
{
	/// <summary>
	/// DefaultMember names toolName for late-bound default access, though only Output is declared
	/// here.
	/// </summary>
	[Guid("6B8DDD86-1278-401E-996B-C41D8292900D")]
	[ComImport]
	[DefaultMember("toolName")]
	[TypeIdentifier]
	public interface VCNMakeTool
	{
		/// <summary>
		/// Output is the NMake output path for the configuration this tool object came from.
		/// </summary>
		string Output
		{
			[DispId(4)]
			[return:MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(4)]
			[param:In]
			[param:MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}
}
