// Stand-in for Microsoft.VisualStudio.Shell (the managed package framework) as the debugger
// package uses it: the Package base class (SetSite -> Initialize, GetService through the site),
// VsShellUtilities.LaunchDebugger (handing the IDE a DebugTargetBlock: VsDebugTargetInfo with its
// strings as BSTR pointers, which Mono can marshal) and the registration attributes the package carries.
// The real Microsoft.VisualStudio.Shell.15.0 Package needs WPF and cannot be sited under Mono.
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>Base class of a package: the shell calls SetSite, which runs Initialize.</summary>
    public abstract class Package : IVsPackage, IServiceProvider, IOleServiceProvider
    {
        private IOleServiceProvider _site;

        protected virtual void Initialize()
        {
        }

        /// <summary>Asks the site for a service by the GUID of its service type.</summary>
        protected object GetService(Type serviceType)
        {
            // Only the site is asked, by the GUID of the service type, and null comes back when
            // the package is not sited. The real Package first answers from its own service
            // container and only then asks the site.
            if (_site == null || serviceType == null) return null;
            Guid service = serviceType.GUID;
            Guid iunknown = new Guid("00000000-0000-0000-C000-000000000046");
            IntPtr ptr;
            if (_site.QueryService(ref service, ref iunknown, out ptr) != 0 || ptr == IntPtr.Zero) return null;
            try { return Marshal.GetObjectForIUnknown(ptr); }
            finally { Marshal.Release(ptr); }
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        int IOleServiceProvider.QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            return _site == null ? E_NOINTERFACE : _site.QueryService(ref guidService, ref riid, out ppvObject);
        }

        public int SetSite(IOleServiceProvider psp)
        {
            _site = psp;
            if (_site != null) Initialize();
            return S_OK;
        }

        public int QueryClose(out int pfCanClose) { pfCanClose = 1; return S_OK; }
        public int Close() { _site = null; return S_OK; }
        /// <summary>
        /// From here to WriteUserOptions every method except QueryService returns E_NOTIMPL in this
        /// stub. The real Package does work in these methods: it creates tool windows, serves
        /// option pages and reads and writes user options.
        /// </summary>
        public int GetAutomationObject(string pszPropName, out object ppDisp) { ppDisp = null; return E_NOTIMPL; }
        public int CreateTool(ref Guid rguidPersistenceSlot) { return E_NOTIMPL; }
        public int ResetDefaults(uint grfFlags) { return E_NOTIMPL; }
        public int GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage) { return E_NOTIMPL; }
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject) { return ((IOleServiceProvider)this).QueryService(ref guidService, ref riid, out ppvObject); }
        public int SaveUserOptions(IVsSolutionPersistence pPersistence) { return E_NOTIMPL; }
        public int LoadUserOptions(IVsSolutionPersistence pPersistence, uint grfLoadOpts) { return E_NOTIMPL; }
        public int ReadUserOptions(Microsoft.VisualStudio.OLE.Interop.IStream pOptionsStream, string pszKey) { return E_NOTIMPL; }
        public int WriteUserOptions(Microsoft.VisualStudio.OLE.Interop.IStream pOptionsStream, string pszKey) { return E_NOTIMPL; }

        internal const int S_OK = 0;
        internal const int E_NOTIMPL = unchecked((int)0x80004001);
        internal const int E_NOINTERFACE = unchecked((int)0x80004002);
    }

    public static class VsShellUtilities
    {
        /// <summary>Hands one launch to the IDE debugger service (SVsShellDebugger).</summary>
        public static void LaunchDebugger(IServiceProvider provider, VsDebugTargetInfo dbgTargetInfo)
        {
            IVsDebugger debugger = provider.GetService(typeof(SVsShellDebugger)) as IVsDebugger;
            if (debugger == null) throw new InvalidOperationException("The IDE has no debugger service.");
            // Mono cannot marshal the structure's BSTR fields: the block has its layout, with the
            // strings as BSTR pointers.
            var block = new DebugTargetBlock(dbgTargetInfo);
            IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(DebugTargetBlock)));
            try
            {
                Marshal.StructureToPtr(block, ptr, false);
                int hr = debugger.LaunchDebugTargets(1, ptr);
                if (hr != 0) Marshal.ThrowExceptionForHR(hr);
            }
            finally
            {
                block.Free();
                Marshal.FreeCoTaskMem(ptr);
            }
        }
    }

    /// <summary>VsDebugTargetInfo as laid out in memory, its BSTR fields as pointers.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct DebugTargetBlock
    {
        public uint cbSize;
        public IntPtr bstrRemoteMachine;
        public DEBUG_LAUNCH_OPERATION dlo;
        public IntPtr bstrMdmRegisteredName;
        public Guid clsidCustom;
        public IntPtr bstrExe, bstrArg, bstrCurDir, bstrEnv;
        public Guid clsidPortSupplier;
        public IntPtr bstrPortName, bstrOptions;
        public uint grfLaunch;
        public IntPtr hStdInput, hStdOutput, hStdError;
        public uint dwClsidCount;
        public IntPtr pClsidList;
        public int fSendStdoutToOutputWindow;

        public DebugTargetBlock(VsDebugTargetInfo i)
        {
            cbSize = (uint)Marshal.SizeOf(typeof(DebugTargetBlock)); dlo = i.dlo; clsidCustom = i.clsidCustom; clsidPortSupplier = i.clsidPortSupplier;
            bstrRemoteMachine = B(i.bstrRemoteMachine); bstrMdmRegisteredName = B(i.bstrMdmRegisteredName); bstrExe = B(i.bstrExe); bstrArg = B(i.bstrArg);
            bstrCurDir = B(i.bstrCurDir); bstrEnv = B(i.bstrEnv); bstrPortName = B(i.bstrPortName); bstrOptions = B(i.bstrOptions);
            grfLaunch = i.grfLaunch; hStdInput = i.hStdInput; hStdOutput = i.hStdOutput; hStdError = i.hStdError;
            dwClsidCount = i.dwClsidCount; pClsidList = i.pClsidList; fSendStdoutToOutputWindow = i.fSendStdoutToOutputWindow;
        }

        public VsDebugTargetInfo ToInfo()
        {
            return new VsDebugTargetInfo
            {
                cbSize = cbSize, dlo = dlo, clsidCustom = clsidCustom, clsidPortSupplier = clsidPortSupplier,
                bstrRemoteMachine = S(bstrRemoteMachine), bstrMdmRegisteredName = S(bstrMdmRegisteredName), bstrExe = S(bstrExe), bstrArg = S(bstrArg),
                bstrCurDir = S(bstrCurDir), bstrEnv = S(bstrEnv), bstrPortName = S(bstrPortName), bstrOptions = S(bstrOptions),
                grfLaunch = grfLaunch, hStdInput = hStdInput, hStdOutput = hStdOutput, hStdError = hStdError,
                dwClsidCount = dwClsidCount, pClsidList = pClsidList, fSendStdoutToOutputWindow = fSendStdoutToOutputWindow
            };
        }

        public void Free()
        {
            foreach (IntPtr p in new[] { bstrRemoteMachine, bstrMdmRegisteredName, bstrExe, bstrArg, bstrCurDir, bstrEnv, bstrPortName, bstrOptions })
                if (p != IntPtr.Zero) Marshal.FreeBSTR(p);
        }

        private static IntPtr B(string s) { return s == null ? IntPtr.Zero : Marshal.StringToBSTR(s); }
        private static string S(IntPtr p) { return p == IntPtr.Zero ? null : Marshal.PtrToStringBSTR(p); }
    }

    /// <summary>
    /// Both attributes in this stub are plain data holders. The real ones derive from
    /// RegistrationAttribute and write the package's registration entries when registration data is
    /// generated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId)
        {
            ProductName = productName; ProductDetails = productDetails; ProductId = productId;
        }
        public string ProductName { get; }
        public string ProductDetails { get; }
        public string ProductId { get; }
        public short IconResourceID { get; set; }
    }
}
