/*
 * Declares the VC project engine's COM collection locally: enumerable, with Item as its default
 * member taking an index object.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.VCProjectEngine
{
	[ComImport, DefaultMember("Item"), TypeIdentifier, Guid("CE4191C3-0F46-4F66-ACF2-BBFECE3B8B7B")]
	public interface IVCCollection : System.Collections.IEnumerable
	{
		[DispId(0)][return: MarshalAs(UnmanagedType.IDispatch)]
		object Item([MarshalAs(UnmanagedType.Struct)] object Index);
	}
}
