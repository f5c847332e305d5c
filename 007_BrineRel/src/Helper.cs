using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.VCProjectEngine;
using IVCRulePropertyStorage = Microsoft.VisualStudio.VCProjectEngine.IVCRulePropertyStorage;
using Microsoft.Win32;
using Extensibility;
using System.Windows.Forms;

namespace BrineRel
{
    static class Helper
    {
        /// <summary>
        /// Expands environment variables given in string with VS style macros.
        /// </summary>
        public static string EvalForVsStyleEnvVars(string text)
        {
            // Turns each "$(NAME)" into "%NAME%" so Windows can expand it, for example "$(TEMP)\x"
            // becomes "%TEMP%\x" before expansion.
            if (text.Contains("$("))
            {
                // Each loop pass removes one "$(" marker, so the loop ends once none are left. A
                // "$(" with no closing ")" after it is left as it is.
                for (int idx = text.IndexOf("$("); idx != -1 && text.IndexOf(")", idx) != -1; idx = text.IndexOf("$("))
                {
                    // replace the '$(' with '%'
                    text = text.Substring(0, idx) + "%" + text.Substring(idx + 2);
                    // find the corresponding ')'
                    idx = text.IndexOf(")", idx);
                    // replace ')' with '%'
                    text = text.Substring(0, idx) + "%" + text.Substring(idx + 1);
                }
            }

            // Names that are not set as environment variables are left as "%NAME%" in the result.
            return Environment.ExpandEnvironmentVariables(text);
        }

    }
}
