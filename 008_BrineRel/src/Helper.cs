using System;
using System.Linq;
using Microsoft.Win32;

namespace BrineRel
{
    static class Helper
    {
        // Environment.ExpandEnvironmentVariables is used to evaluate embedded environment variables in
        // VSI settings and paths. However, Visual Studio macros include parenthesis and thus are not
        // immediately compatible so we convert them into what the function expects.
        public static string EvalForVsStyleEnvVars(string text)
        {
            // convert VS to Win EnvVars for expansion
            if (text.Contains("$("))
            {
                // "$(VAR)" becomes "%VAR%". Each pass replaces the first "$(" and then the first
                // ")" after it. For example, "a$(X)b" becomes "a%X%b". A "$(" with no ")" after it
                // is left as it is.
                for (int index = text.IndexOf("$("); index != -1 && text.IndexOf(")", index) != -1; index = text.IndexOf("$("))
                {
                    text = text.Substring(0, index) + "%" + text.Substring(index + 2);
                    index = text.IndexOf(")", index);
                    text = text.Substring(0, index) + "%" + text.Substring(index + 1);
                }
            }
            return Environment.ExpandEnvironmentVariables(text);
        }

    }
}
