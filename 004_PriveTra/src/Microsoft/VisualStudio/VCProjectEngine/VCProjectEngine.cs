using System;
using System.Runtime.InteropServices;

//This file is for the definitions of manual typelib of VCProjectEngine
//Visual Studio 2010 and later releases.
namespace Microsoft.VisualStudio.VCProjectEngine
{
	/// <summary>
	/// Project-engine level Evaluate, expanding macros without a file configuration.
	/// </summary>
	[Guid("00F07624-7D99-4D86-9626-3C1E2D1EB1BA")]
	[ComImport, TypeIdentifier]
	public interface VCProjectEngine
	{
		[DispId(225)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Evaluate([In, MarshalAs(UnmanagedType.BStr)] string In);
	}
}
