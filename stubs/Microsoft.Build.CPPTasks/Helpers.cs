// Stands in for the VC++ task library's Microsoft.Build.CPPTasks.Helpers (GetOutputFileName only).
using System.IO;

namespace Microsoft.Build.CPPTasks
{
    public static class Helpers
    {
        /// <summary>The output name for a source: outputFileOrDir itself when it names a file; the
        /// source's name with outputExtension inside it when it names a folder (ends with a slash);
        /// the source's name with outputExtension when it is empty.</summary>
        public static string GetOutputFileName(string sourceFile, string outputFileOrDir, string outputExtension)
        {
            string name = Path.GetFileName(Path.ChangeExtension(sourceFile, outputExtension));
            if (string.IsNullOrEmpty(outputFileOrDir))
                return name;
            if (outputFileOrDir.EndsWith("\\") || outputFileOrDir.EndsWith("/"))
                return Path.Combine(outputFileOrDir.TrimEnd('\\', '/'), name);
            return outputFileOrDir;
        }
    }
}
