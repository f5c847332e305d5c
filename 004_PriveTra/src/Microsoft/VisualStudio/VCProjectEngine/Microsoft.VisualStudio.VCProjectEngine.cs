#pragma warning disable 1591

namespace Microsoft.VisualStudio.VCProjectEngine
{
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;



    [TypeIdentifier]
    [DefaultMember("Item")]
    [Guid("CE4191C3-0F46-4F66-ACF2-BBFECE3B8B7B")]
    [ComImport]
    public interface IVCCollection : IEnumerable
    {
        /// <summary>
        /// DispId 0 makes Item the default member, so late-bound callers can index the collection
        /// directly; the index is passed as a VARIANT.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Item([In][MarshalAs(UnmanagedType.Struct)] object Index);
    }

    [TypeIdentifier]
    [ComImport]
    [Guid("E6D70D5A-3095-4F66-A574-22DBD4DEAD77")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVCRulePropertyStorage
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetEvaluatedPropertyValue([MarshalAs(UnmanagedType.BStr)][In] string bstrPropertyName);
    }

    [TypeIdentifier]
    [Guid("F6DEA060-B8B5-48BC-8986-AC2BB5E4788C")]
    [ComImport]
    [DefaultMember("toolName")]
    public interface VCCLCompilerTool
    {
        string ObjectFile
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(173)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(173)]
            set;
        }

    }

    [TypeIdentifier]
    [ComImport]
    [Guid("0168EA0D-6DB0-457E-BDDD-27FD7A3EDFBB")]
    public interface VCConfiguration
    {
        object Tools
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(707)]
            get;
        }

        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(709)]
        string Evaluate([In][MarshalAs(UnmanagedType.BStr)] string In);

        IVCCollection Rules
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(781)]
            get;
        }

    }
}

#pragma warning restore 1591
