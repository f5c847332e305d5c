/*
 * Detects and drives two distributed build systems: SN-DBS is found through environment variables
 * and probed through a global mutex, and IncrediBuild through a registry folder and the state of
 * its agent service. SystemForDistribution picks one of them. CreateNewBuildSession returns a
 * session for that system, whose Start launches a master process and blocks until the process sets
 * a ready event or exits. Each session owns its child process and the events shared with it. Stop
 * sets the stop event, waits up to 30 seconds and then kills the process, and the finalizers call
 * Stop as a last resort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;
using Microsoft.Win32;


namespace BrineRel {
/// <summary>
/// A thin wrapper around Sn-DBS and IncrediBuild command line
/// interfaces.
/// </summary>
static class DistributedBuild
{
  /// <summary>
  /// The numeric values matter: DBS is 0 and XGE is 1, so a stored preference can be cast straight
  /// to this enum, and LOCAL is -1 for building without distribution.
  /// </summary>
  public enum Type
  {
    DBS = 0,
    XGE,
    LOCAL = -1,
  }

  public static bool IsAnyInstalled    { get { return IsSnDbsV2Installed || IsIncrediBuildInstalled; } }
  public static bool IsBuildAvailable   { get { return IsSnDbsV2Running || IsIncrediBuildRunning; } }
  /// <summary>
  /// The stored preference decides only when both systems run; when just one runs it is chosen
  /// regardless, and with neither running the result is LOCAL.
  /// </summary>
  public static Type SystemForDistribution {
    get
    {
      bool snv2 = IsSnDbsV2Running;
      bool inc  = IsIncrediBuildRunning;
      if (snv2 && !inc)
        return Type.DBS;
      else if (!snv2 && inc)
        return Type.XGE;
      else if (snv2 && inc)
        return (Type)GlobalSettings.GetVsiSettingOrDefaultValue(GlobalSettings.ID.DistribSystemPref);
      else
        return Type.LOCAL;
    }
  }

  /// <summary>
  /// Returns null for LOCAL or any other value, so callers must check before calling Start. The
  /// unique part is the process id followed by the counter padded to eight digits, so process 4120
  /// with counter 7 gives "412000000007", which keeps IDs and XGE event names distinct per session
  /// and per process.
  /// </summary>
  public static BuildSession CreateNewBuildSession(Type type, string args, string name)
  {
    string name_unique = Process.GetCurrentProcess().Id.ToString() + string.Format("{0:00000000}", _counter++);
    switch (type)
    {
      case Type.DBS: return new DbsBuildSession(name_unique, args);
      case Type.XGE: return new XgeBuildSession(name_unique, args, name);
    }
    return null;
  }

  private static int _counter = 0;

  #region Sn-Dbs

  public static bool IsSnDbsV2Installed { get { return !string.IsNullOrEmpty(DbsV2BinDirectory); } }
  public static string DbsV2Stub        { get { return "dbsbuild.exe"; } }
  /// <summary>
  /// When no directory is found this yields only the file name, because Path.Combine with an empty
  /// first part returns the second part.
  /// </summary>
  public static string DbsV2StubPath    { get { return Path.Combine(DbsV2BinDirectory, DbsV2Stub); } }
  /// <summary>
  /// BELRAVEL_ROOT_DIR is checked before SN_COMMON_PATH; a directory counts only if dbsbuild.exe is in
  /// it. The result is empty when neither holds it.
  /// </summary>
  public static string DbsV2BinDirectory
  {
    get
    {
      // expect 2.0 to set BELRAVEL_ROOT_DIR if its been installed
      string rootdir = Environment.GetEnvironmentVariable("BELRAVEL_ROOT_DIR");
      if (!string.IsNullOrEmpty(rootdir))
      {
        string binpath = Path.Combine(rootdir, "Common\\SN-DBS\\bin");
        if (File.Exists((binpath + "\\" + DbsV2Stub).Replace('\\', Path.DirectorySeparatorChar)))
          return binpath;
      }
      // expect old style
      string sncommonpath = Environment.GetEnvironmentVariable("SN_COMMON_PATH");
      if (!string.IsNullOrEmpty(sncommonpath))
      {
        string stripped = Path.Combine(sncommonpath, "bin");
        if (File.Exists((stripped + "\\" + DbsV2Stub).Replace('\\', Path.DirectorySeparatorChar)))
          return stripped;
      }
      return "";
    }
  }
  /// <summary>
  /// Running is judged by whether the global SN-DBS mutex exists; OpenExisting throws when it does
  /// not, and the catch turns that into false. The mutex is only opened and disposed, never waited
  /// on.
  /// </summary>
  public static bool IsSnDbsV2Running
  {
    get
    {
      try
      {
      using (Mutex mtx = Mutex.OpenExisting("Global\\SNDBS2_APP_MUTEX"))
        return mtx != null;
      }
      catch (Exception)
      {
        return false;
      }
    }
  }

  #endregion


  #region IncrediBuild


  public static bool IsIncrediBuildInstalled { get { return !string.IsNullOrEmpty(IncrediBuildInstallDir); } }
  public static string IncStub               { get { return "ibbuild.exe"; } }
  /// <summary>
  /// ibbuild.exe lives in this tool's own bin directory, not IncrediBuild's; XgeBuildSession puts
  /// that directory on xgConsole's PATH so the command it runs can be found.
  /// </summary>
  public static string IncStubPath           { get { return Path.Combine(GlobalValues.VsiInstallDir+"\\bin", IncStub); } }
  public static string XgConsolePath         { get { return Path.Combine(IncrediBuildInstallDir, "xgConsole.exe"); } }
  /// <summary>
  /// Scans the installed services for the agent by exact name. An agent found but not running ends
  /// the scan with false, and any error while querying services also gives false.
  /// </summary>
  public static bool IsIncrediBuildRunning
  {
    get
    {
      try
      {
        ServiceController[] scServices = ServiceController.GetServices();
        foreach (ServiceController scTemp in scServices)
        {
          if (scTemp.ServiceName == "IncrediBuild_Agent")
          {
            if (scTemp.Status != ServiceControllerStatus.Running)
              break;
            else
              return true;
          }
        }
      }
      catch (Exception)
      {}
      return false;
    }
  }
  /// <summary>
  /// A missing key leaves regKey null and a missing value makes GetValue return null, so either
  /// case throws on the next call and the catch returns an empty string, which
  /// IsIncrediBuildInstalled reads as not installed.
  /// </summary>
  public static string IncrediBuildInstallDir
  {
    get
    {
      try
      {
        // must open the a key under LocalMachine, sub key is under HKLM\SOFTWARE
        using RegistryKey regKey = Registry.LocalMachine.OpenSubKey(GlobalValues.IncrediRegistryKey);
        return regKey.GetValue("Folder").ToString();
      }
      catch (Exception)
      {
        return "";
      }
    }

  }

  #endregion


  #region BuildSessionImpl


  /// <summary>
  /// ID is set by each subclass constructor. _running is set by Start only after the master signals
  /// ready, and Stop checks it to choose between a graceful shutdown and a plain kill.
  /// </summary>
  public abstract class BuildSession
  {
    public string ID { get; set; }

    public abstract Type DistribType { get; }

    public abstract bool Start();
    // could take a flag for whether the session was aborted and should terminate any jobs that were started
    public abstract bool Stop(bool aborted = false);

    protected BuildSession() {}
    protected bool _running = false;
  }

  public class DbsBuildSession : BuildSession
  {
    public DbsBuildSession(string unique, string args)
    {
      ID = "__VSIDbsBuildID_" + unique;
      _args = args;
    }

    ~DbsBuildSession() { Stop(); }

    public override Type DistribType { get { return Type.DBS; } }

    /// <summary>
    /// Calling Start on a session that is already running returns true and does nothing. Any
    /// failure is logged, Stop cleans up, and the method returns false rather than throwing.
    /// </summary>
    public override bool Start()
    {
      if (_running)
        return true;

      IntPtr ptrEventReadyDup = IntPtr.Zero;
      try
      {
        IdentityReference ir = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
        EventWaitHandleAccessRule wr = new EventWaitHandleAccessRule(ir, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
        EventWaitHandleSecurity  sec = new EventWaitHandleSecurity();
        sec.AddAccessRule(wr);

        bool res = false;
        IntPtr current = Process.GetCurrentProcess().Handle;
        _eventstop = new EventWaitHandle(false, EventResetMode.ManualReset, "", out res, sec);
        _win32stop = IntPtr.Zero;
        // The duplicate is made inheritable (the true argument), so the child started by
        // Process.Start can inherit it; its numeric value is what goes on the command line.
        Win32Api.DuplicateHandle(current, _eventstop.SafeWaitHandle.DangerousGetHandle(), current, out _win32stop, 0, true, Win32Api.DUPLICATE_SAME_ACCESS);
        EventWaitHandle eventready = new EventWaitHandle(false, EventResetMode.ManualReset, "", out res, sec);
        ptrEventReadyDup = IntPtr.Zero;
        // The ready duplicate is closed in finally once the wait is over, while _win32stop stays
        // open until Stop closes it.
        Win32Api.DuplicateHandle(current, eventready.SafeWaitHandle.DangerousGetHandle(), current, out ptrEventReadyDup, 0, true, Win32Api.DUPLICATE_SAME_ACCESS);

        // when you recieve -master, an instance becomes master and the only instance that will invoke vcbuild or ecebuild. Also,
        // the xml will be output when the master terminates.
        string args = string.Format("-es {0} -ef {1} -er {2} -master -id {3} {4}", (int)_win32stop, (int)_win32stop, (int)ptrEventReadyDup, ID, _args).TrimEnd();
        ProcessStartInfo psi = new ProcessStartInfo(DbsV2StubPath, args) { UseShellExecute = false, CreateNoWindow = true };
        _eventmasterexited = new EventWaitHandle(false, EventResetMode.ManualReset);
        _master = new Process() { StartInfo = psi, EnableRaisingEvents = true };
        _master.Exited += MasterExitNotification;
        if (_master.Start() && !_master.HasExited)
        {
          EventWaitHandle ev = eventready;
          WaitHandle[] wh = new WaitHandle[] { ev, _eventmasterexited };
          // WaitAny returns 0 when ready is set, 1 when the master exited first, or WaitTimeout
          // after MAXWAIT (30 seconds). Only 0 marks the session running; the other two become
          // exceptions handled below.
          int wait = WaitHandle.WaitAny(wh, MAXWAIT);
          if (wait == 0) // ready has been set
            _running = true;
          else if (wait == WaitHandle.WaitTimeout)
            throw new Exception("Wait timed out for DBS Master instance to set Ready event");
          else
            throw new Exception("DBS Master instance exited before setting Ready event");
        }
        else
          throw new Exception(string.Format("Process run failed \"{0}\"", DbsV2StubPath));
      }
      catch (Exception e)
      {
        Log.Error(e.Message);
        // _running is still false here, so Stop kills a master that started and ignores one that
        // never started.
        Stop();
      }
      finally
      {
        // always close the duplicated ready handle because it's handed off to stub
        if (ptrEventReadyDup != IntPtr.Zero)
          Win32Api.CloseHandle(ptrEventReadyDup);
      }
      return _running;
    }

    /// <summary>
    /// Always returns true. A running session is asked to stop through the stop event and given
    /// MAXWAIT to exit before it is killed.
    /// </summary>
    public override bool Stop(bool aborted = false)
    {
      if (_running)
      {
        _running = false; // toggle first to avoid stack overflow in MasterExitNotification
        _eventstop.Set();

        if (_master != null && !_master.WaitForExit(MAXWAIT))
          _master.Kill();
        _master = null;
      }
      else if (_master != null)
      {
        try { if (!_master.HasExited) _master.Kill(); } catch (InvalidOperationException) { /* never started */ }
        _master = null;
      }
      // The inheritable stop handle is closed on every path, including after a failed Start, and
      // then zeroed so a later Stop or the finalizer does not close it twice.
      if (_win32stop != IntPtr.Zero)
      {
        Win32Api.CloseHandle(_win32stop);
        _win32stop = IntPtr.Zero;
      }
      return true;
    }

    protected void MasterExitNotification(object sender, EventArgs e)
    {
      if (_eventmasterexited != null)
        _eventmasterexited.Set();
    }

    private const int MAXWAIT = 30000;
    private Process _master = null;
    private EventWaitHandle _eventmasterexited = null;
    private EventWaitHandle _eventstop = null;
    private IntPtr _win32stop = IntPtr.Zero;
    private string _args = "";
  }

  public class XgeBuildSession : BuildSession
  {
    /// <summary>
    /// Every character in the title other than a letter, digit, hyphen or dot becomes an
    /// underscore, so "My Game (x64)" becomes "My_Game__x64_". The three named Global events are
    /// created here, before Start, so they already exist when the stub opens them by name.
    /// </summary>
    public XgeBuildSession(string unique, string args, string name)
    {
      ID    = "__VSIXgeBuildID_" + unique;
      _args = args;
      _name = name;
      for (int i = 0; i < _name.Length; ++i)
      {
        char c = _name[i];
        if (!char.IsLetterOrDigit(c) && c != '-' && c != '.')
        {
          _name = _name.Remove(i, 1).Insert(i, "_");
        }
      }

      // create the security on the handle so that the 'xgConsole.exe' process can access them
      IdentityReference    ir = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
      EventWaitHandleAccessRule wr = new EventWaitHandleAccessRule(ir, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
      _security = new EventWaitHandleSecurity();
      _security.AddAccessRule(wr);

      bool res = false;
      // The strings for these events is the only way to have handles that can be passed as
      // an arg across to xgconsole.exe. This is ok, because there is a single point of success (uniquness)
      // which is Mutex creations, and these are a single noop assignment if the Mutex has already been created.
      IntPtr current = Process.GetCurrentProcess().Handle;
      _nameready    = @"Global\__VSI_XGE_STUB_READY_EV_" + unique + "__";
      _namestop     = @"Global\__VSI_XGE_STUB_STOP_EV_" + unique + "__";
      _namefinished = @"Global\__VSI_XGE_STUB_FINISH_EV_" + unique + "__";
      _eventready    = new EventWaitHandle(false, EventResetMode.ManualReset, _nameready, out res, _security);
      _eventstop     = new EventWaitHandle(false, EventResetMode.ManualReset, _namestop, out res, _security);
      _eventfinished = new EventWaitHandle(false, EventResetMode.ManualReset, _namefinished, out res, _security);
    }

    ~XgeBuildSession() { Stop(); }

    public override Type DistribType { get { return Type.XGE; } }

    public override bool Start()
    {
      if (_running)
        return true;

      try
      {
        // The stub gets event names rather than handle values because it runs under xgConsole
        // instead of as a direct child of this process.
        string args = string.Format("{0} -es {1} -ef {2} -er {3} -master -id {4} {5}", IncStub, _namestop, _namefinished, _nameready, ID, _args).TrimEnd();
        // Visual Studio style variables in the profile setting are expanded first. A missing file
        // only logs a warning, and an empty path falls back to the setting's default.
        string prof = Helper.EvalForVsStyleEnvVars(GlobalSettings.GetVsiSettingOrDefaultValue(GlobalSettings.ID.XgeProfilePath).ToString());
        if (!File.Exists(prof))
          Log.Warning(string.Format("Specified XGE xml path does not exist '{0}'", prof));
        if (string.IsNullOrEmpty(prof))
          prof = GlobalSettings.GetVsiSettingDefault(GlobalSettings.ID.XgeProfilePath).ToString();
        args = string.Format("/command=\"{0}\" /profile=\"{1}\" /useidemonitor /nologo", args, prof);
        args += string.IsNullOrEmpty(_name) ? "" : " /title=" + _name;
        ProcessStartInfo psi = new ProcessStartInfo(XgConsolePath, args) { UseShellExecute = false, CreateNoWindow = true };
        _eventmasterexited = new EventWaitHandle(false, EventResetMode.ManualReset);
        _master = new Process() { StartInfo = psi, EnableRaisingEvents = true };
        _master.Exited += MasterExitNotification;
        // XGE vs-style vars block exec so make sure to push in path with vsi bin dir (specifically ibbuild.exe stub)
        string path = GetPathEnvWithVsiBinDir();
        // Keys are compared case-insensitively by upper-casing them, and only the first PATH entry
        // found is replaced.
        foreach (string key in _master.StartInfo.EnvironmentVariables.Keys)
          if (key.ToUpper() == "PATH")
          {
            _master.StartInfo.EnvironmentVariables[key] = path;
            break;
          }
        if (_master.Start() && !_master.HasExited)
        {
          WaitHandle[] wh = new WaitHandle[] { _eventready, _eventmasterexited };
          int wait = WaitHandle.WaitAny(wh, MAXWAIT);
          if (wait == 0) // ready has been set
            _running = true;
          else if (wait == WaitHandle.WaitTimeout)
            throw new Exception("Wait timed out for XGE Master instance to set Ready event");
          else
            throw new Exception("XGE Master instance exited before setting Ready event");
        }
        else
          throw new Exception(string.Format("Process run failed \"{0}\"", XgConsolePath));
      }
      catch (Exception e)
      {
        Log.Error(e.Message);
        Stop();
      }
      return _running;
    }

    public override bool Stop(bool aborted = false)
    {
      if (_running)
      {
        // On abort, a separate xgConsole /Stop is run and given up to MAXWAIT before the stop
        // event is set.
        if (aborted)
        {
          // must spawn xgconsole to send stop to xgconsole to stop the build properly
          ProcessStartInfo psi = new ProcessStartInfo(XgConsolePath, @"/Stop") { UseShellExecute = false, CreateNoWindow = true };
          Process master = new Process() { StartInfo = psi };
          master.Start();
          master.WaitForExit(MAXWAIT);
        }
        _running = false; // toggle first to avoid stack overflow in MasterExitNotification
        _eventstop.Set();

        if (_master != null && !_master.WaitForExit(MAXWAIT))
          _master.Kill();
        _master = null;
      }
      else if (_master != null)
      {
        try { if (!_master.HasExited) _master.Kill(); } catch (InvalidOperationException) { /* never started */ }
        _master = null;
      }
      return true;
    }

    /// <summary>
    /// Prepends this tool's bin directory unless it already appears anywhere in PATH, compared
    /// without regard to case. For example, PATH "C:\Windows" with install directory "D:\Vsi"
    /// becomes "D:\Vsi\bin;C:\Windows", and a null PATH gives "D:\Vsi\bin;".
    /// </summary>
    protected string GetPathEnvWithVsiBinDir()
    {
      string path = Environment.GetEnvironmentVariable("PATH") ?? "";
      string binpath = GlobalValues.VsiInstallDir + "\\bin";
      if (path.IndexOf(binpath, StringComparison.OrdinalIgnoreCase) == -1)
        return path.Insert(0, binpath + ";");
      return path;
    }

    protected void MasterExitNotification(object sender, EventArgs e)
    {
      if (_eventmasterexited != null)
        _eventmasterexited.Set();
    }
    private const int MAXWAIT = 30000;
    private Process _master = null;
    private EventWaitHandle _eventmasterexited = null;
    private string _nameready;
    private string _namestop;
    private string _namefinished;
    private EventWaitHandle _eventready;
    private EventWaitHandle _eventstop;
    private EventWaitHandle _eventfinished;
    private EventWaitHandleSecurity _security;
    private string _args = "";
    private string _name = "";
  }

  #endregion
}
}
