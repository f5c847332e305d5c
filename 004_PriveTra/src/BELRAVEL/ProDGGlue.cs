using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;

namespace BELRAVEL
{
	/// <summary>
	/// Values start at 1, so a zero ProDGMode is not a valid mode.
	/// </summary>
	[Guid("FDBEF85A-4DD1-457e-87A6-C5F4B038A992"), ComVisible(true)]
	public enum ProDGMode
	{
		prodgModeDesign = 1,
		prodgModeDebug = 2,
		prodgModePerf = 3,
	}


	/// <summary>
	/// Start is zero, so it cannot be tested with a bit mask; the step values occupy the low bits
	/// and Selected is a separate bit that can be combined with them.
	/// </summary>
	[Guid("6335890B-1E99-4bae-9D8C-7AD8A3D1D4C2"), ComVisible(true)]
	public enum DBGMODEFLAGS
	{
		Start          = 0x00000000,
		StepInto       = 0x00000001,
		RunToCursor    = 0x00000002,
		Selected       = 0x00000010,
	}

	/// <summary>
	/// Event sink clients implement it; dispatch-only, so the DispId is the contract.
	/// </summary>
	[Guid("10A965E9-B9BE-4f51-84B2-CDE2D3424313"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IProDGModeChangeEvents
	{
		[DispId(1)]
		void OnProDGModeChange(ProDGMode Mode);
	}
                                                
	/// <summary>
	/// Has the same signature as OnProDGModeChange, so handlers can forward to the sink.
	/// </summary>
	public delegate void ProDGModeChangeDelegate(ProDGMode Mode);


	internal static class NativeMethods
	{
		/// <summary>
		/// These return HRESULTs; callers must check for failure rather than rely on exceptions.
		/// </summary>
		[DllImport("ole32.dll", EntryPoint = "GetRunningObjectTable")]
		public static extern int GetRunningObjectTable(int reserved, out Microsoft.VisualStudio.OLE.Interop.IRunningObjectTable prot);

		/// <summary>
		/// The returned pdwRegister is needed later by RevokeActiveObject; losing it leaves the
		/// object registered.
		/// </summary>
		[DllImport("oleaut32.dll", EntryPoint = "RegisterActiveObject")]
		public static extern int RegisterActiveObject([MarshalAs(UnmanagedType.IUnknown)] object punk, ref Guid rclsid, uint dwFlags, out uint pdwRegister);

		[DllImport("oleaut32.dll", EntryPoint = "RevokeActiveObject")]
		public static extern int RevokeActiveObject(uint dwRegister, out uint pReserved);

		[DllImport("ole32.dll", EntryPoint = "CreateBindCtx")]
		public static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);
	}


	/// <summary>
	/// Dual interface published to COM clients; adding or reordering members changes the vtable
	/// layout.
	/// </summary>
	[Guid("E6E95639-633D-41c2-AD64-87258D06FCF6"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IProDGGlue 
	{
		/// <summary>
		/// Get the compilation mode of the startup project.
		/// </summary>
		/// <returns>prodgModeDesign, prodgModeDebug or prodgModePerf.</returns>
		ProDGMode GetProDGMode();


		/// <summary>
		/// Set the compilation mode of the startup project.
		/// </summary>
		/// <param name="mode">Mode to be set (design, debug or perf).</param>
		/// <returns>True if the mode was set successfully, false otherwise.</returns>
		bool SetProDGMode(ProDGMode mode);
	
		/// <summary>
		/// Get the executable path from the startup project. 
		/// </summary>
		/// <returns>The executable path.</returns>
		string GetExecutablePath();

		/// <summary>
		/// Get the command-line arguments for debugging.
		/// </summary>
		/// <returns>A string containing the arguments.</returns>
		string GetDebugArgs();

		/// <summary>
		/// Raw value returned as uint; DBGMODEFLAGS gives the bit meanings.
		/// </summary>
		uint GetDebugMode();

		bool IsStartupProjectProDG();

		string GetStartUpProjectExePath();

		/// <summary>
		/// Marshalled as a plain interface pointer for the events object.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Interface)]
		object GetEvents();

		object DTE
		{
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}
	}



	/// <summary>
	/// Read-only snapshot of the debug session for the debugger to query.
	/// </summary>
	[Guid("F588A80E-CE75-4761-9484-809D6DF968DE"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IProDGGlue_DebugSessionInfo
	{
		string ExecutablePath { get;}
		string DebugArgs { get; }
		UInt32 DebugMode { get; }

		string CursorSourceFile { get; }
		/// <summary>
		/// Cursor position values are 64-bit to fit the COM interface.
		/// </summary>
		Int64 CursorFileLine { get; }
		Int64 CursorCharOffset { get; }
		string WorkingDirectory { get; }

		bool CoreDumpSession { get; }

		string MappingFile { get; }

		/// <summary>
		/// Attaches to a process on the given target.
		/// </summary>
		/// <param name="targetId">The target to attach on.</param>
		/// <param name="processId">The id of the process to attach to</param>
		/// <returns>True if attaching succeeded, False otherwise</returns>
		bool AttachToProcess(string targetId, UInt64 processId);
	}


	/// <summary>
	/// A separate interface, so existing clients of IProDGGlue keep their vtable.
	/// </summary>
	[Guid("F6F7E2E6-0540-41c5-8F8B-41313E8775B0"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IProDGGlue_RazorInfo
	{
		/// <summary>
		/// Specifies whether the startup project is a ProDG project
		/// </summary>
		bool IsStartupProjectProDG { get; }

		/// <summary>
		/// Gets the executable path of the startup project.
		/// </summary>
		string StartUpProjectExePath { get; }

		/// <summary>
		/// Gets or sets the command line arguments for the startup project.
		/// </summary>
		string StartUpProjectArgsRazor { get; set; }

		/// <summary>
		/// Specifies whether the target needs to be rebooted before debugging. 
		/// </summary>
		bool StartUpProjectReboot { get; }

		/// <summary>
		/// Gets the Working Directory for debuggee session
		/// </summary>
		string WorkingDirectory { get; }

		/// <summary>
		/// Returns the debug Target
		/// </summary>
		string Target { get; }

		/// <summary>
		/// Specifies mapping file location
		/// </summary>
		string MappingFile { get; }
	}

	/// <summary>
	/// Property-based successor of IProDGGlue; SetProDGMode returns whether the requested mode is
	/// now active.
	/// </summary>
	[Guid("E99FF8E3-E43A-4829-9231-D2E55471034C"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IProDGGlue2
	{
		/// <summary>
		/// Returns the current compilation mode of the startup project.
		/// </summary>
        ProDGMode ProDGMode { get;  }

		/// <summary>
        /// Try to set the compilation mode of the startup project.
		/// </summary>
		/// <param name="mode">Mode to be set (design, debug or perf).</param>
		/// <returns>True if the compilation mode is the selected one.</returns>
		bool SetProDGMode(ProDGMode mode);

		/// <summary>
		/// Access to ProDG Events interface
		/// </summary>
		object Events { [return: MarshalAs(UnmanagedType.Interface)] get; }

		/// <summary>
		/// Access to DTE2 interface
		/// </summary>
		object DTE { [return: MarshalAs(UnmanagedType.IDispatch)] get;  }
	}
}
