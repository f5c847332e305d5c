/*
 * Logs one MSBuild warning or error whose text comes from the resource named after Code. Arguments
 * are split into format values by ParseArguments. Type picks the severity and defaults to warning.
 * The task returns false for an error, for an unknown Type and for a failed lookup.
 */
namespace BELRAVEL.Build.CPPTasks.Common
{
    using Microsoft.Build.Utilities;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Logs a localized warning or error chosen by Code from the "BELRAVELMessage.&lt;Code&gt;"
    /// resource; returns false for errors.
    /// </summary>
    public class BELRAVELMessage : Task
    {
        /// <summary>
        /// Binds the logging helper to the BELRAVEL strings table, so each resource name below is
        /// looked up there.
        /// </summary>
        public BELRAVELMessage() : base(BELRAVEL_Build_CPPTasks_Strings.ResourceManager)
        {
        }

        public override bool Execute()
        {
            bool flag2;
            // An unset or empty Type is written back as Warning, so a bare call logs a warning and
            // succeeds.
            if (string.IsNullOrEmpty(this.Type))
            {
                this.Type = "Warning";
            }
            try
            {
                if (string.Equals(this.Type, "Warning", StringComparison.OrdinalIgnoreCase))
                {
                    base.Log.LogWarningWithCodeFromResources("BELRAVELMessage." + this.Code, ParseArguments(this.Arguments));
                    flag2 = true;
                }
                else if (string.Equals(this.Type, "Error", StringComparison.OrdinalIgnoreCase))
                {
                    base.Log.LogErrorWithCodeFromResources("BELRAVELMessage." + this.Code, ParseArguments(this.Arguments));
                    flag2 = false;
                }
                else
                {
                    base.Log.LogErrorWithCodeFromResources("BELRAVELMessage.InvalidType", new object[] { this.Type });
                    flag2 = false;
                }
            }
            catch (ArgumentException)
            {
                // An ArgumentException from any of the logging calls is reported as an invalid
                // Code, naming the code that was asked for.
                base.Log.LogErrorWithCodeFromResources("BELRAVELMessage.InvalidCode", new object[] { this.Code });
                flag2 = false;
            }
            return flag2;
        }

        /// <summary>
        /// Splits on semicolons that are not escaped and turns each \; into a plain semicolon, so
        /// x;y\;z gives x and y;z. A null or empty string yields null. Empty fields such as the
        /// middle of a;;b are kept, and a final unescaped semicolon adds no trailing empty entry.
        /// </summary>
        private static object[] ParseArguments(string arguments)
        {
            if (string.IsNullOrEmpty(arguments))
            {
                return null;
            }
            List<string> arr = new List<string>();
            bool flag = false;
            int index = 0;
            int num2 = 0;
            while (index < arguments.Length)
            {
                if ((arguments[index] == ';') && !flag)
                {
                    arr.Add(arguments.Substring(num2, index - num2).Replace(@"\;", ";"));
                    num2 = index + 1;
                }
                else if (index == (arguments.Length - 1))
                {
                    arr.Add(arguments.Substring(num2, (index - num2) + 1).Replace(@"\;", ";"));
                }
                // Records whether this character is a backslash, so that a semicolon right after
                // it stays in the current field.
                flag = arguments[index] == '\\';
                index++;
            }
            return arr.ToArray();
        }

        public string Arguments { get; set; }
        public string Code { get; set; }
        public string Type { get; set; }
    }
}
