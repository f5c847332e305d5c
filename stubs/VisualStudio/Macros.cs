// Part of the IDE stand-in (see Program.cs): /Macro <assembly> <Namespace.Class.Method> runs a
// public static method of an assembly inside the IDE, handing it the DTE, as a macro runs with the
// IDE's automation model. An outside client of a package (for example of the debugger package's
// glue interfaces) can be tried this way. Assemblies the IDE has already loaded are shared with it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EnvDTE80;

namespace VisualStudioStandIn
{
    static class Macros
    {
        public static void Run(string assemblyPath, string method)
        {
            ResolveEventHandler shared = (s, e) => AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == new AssemblyName(e.Name).Name);
            AppDomain.CurrentDomain.AssemblyResolve += shared;
            try
            {
                int dot = method.LastIndexOf('.');
                Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(assemblyPath));
                MethodInfo m = assembly.GetType(method.Substring(0, dot), true).GetMethod(method.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                if (m == null) throw new ArgumentException("No public static method " + method);
                Console.WriteLine("[IDE] macro " + method);
                m.Invoke(null, new object[] { Com.Wrap<DTE2>(Program.Ide) });
            }
            catch (Exception e)
            {
                Program.Fail("macro " + method + ": " + (e is TargetInvocationException ? e.InnerException : e));
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= shared;
            }
        }
    }
}
