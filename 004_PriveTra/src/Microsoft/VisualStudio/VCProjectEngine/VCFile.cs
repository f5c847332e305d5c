/*
 * Describes a file inside a Visual C++ project as a COM interface: its owning project, its name,
 * its full path and a relative path that can also be written.
 */
using System;
using System.Runtime.InteropServices;

//This file is for the definitions of manual typelib of VCProjectEngine
//Visual Studio 2010 and later releases.
namespace Microsoft.VisualStudio.VCProjectEngine
{
    /// <summary>
    /// The Guid plus TypeIdentifier let the runtime treat this as the same interface as any other
    /// one with that Guid.
    /// </summary>
    [Guid("20324235-49B5-4426-8507-3626E4A31182")]
    [ComImport]
    [TypeIdentifier]
    public interface VCFile : VCProjectItem
    {
        object project
        {
            [DispId(676)]
            [return:MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
        string Name
        {
            [DispId(403)]
			[return: MarshalAs(UnmanagedType.BStr)]			
			get;
        }
        string RelativePath
        {
            [DispId(402)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(402)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        string FullPath
        {
            [DispId(401)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
