/*
 * Provides static string lookup over two ResourceManagers set by Init, with the local one tried
 * before a shared fallback. Lookups use the current UI culture, and formatting uses the current
 * culture only when arguments are given. Before Init, or when neither manager has the name, a
 * message naming the missing key is returned instead of null.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace BrineRel
{
    internal static class ResourceUtil
    {
        private static ResourceManager localResources;
        private static ResourceManager sharedResources;

        internal static void Init(ResourceManager localRes, ResourceManager sharedRes)
        {
            localResources  = localRes;
            sharedResources = sharedRes;
        }
        /// <summary>
        /// Format a specified resource string
        /// </summary>
        internal static string FormatResourceString(string resourceName, params object[] args)
        {
            return FormatString(GetString(resourceName), args);
        }

        /// <summary>
        /// Format a string using current culture
        /// </summary>
        /// <param name="unformatted">the string to format</param>
        /// <param name="args">optional format args</param>
        /// <returns>the formatted string</returns>
        internal static string FormatString(string unformatted, params object[] args)
        {
            // Without arguments the text is returned unchanged, so a resource containing "{0}"
            // keeps it literally.
            if (args != null && args.Length > 0)
            {
                return string.Format(CultureInfo.CurrentCulture, unformatted, args);
            }
            else
            {
                return unformatted;
            }
        }

        internal static string GetString(string name)
        {
            // Try the specific resources first
            string value = null;

            // Exceptions from the local manager are swallowed and the lookup falls through to the
            // shared one. The shared lookup has no such guard.
            try
            {
                if (localResources != null)
                {
                    value = localResources.GetString(name, CultureInfo.CurrentUICulture);
                }
            }
            catch (Exception)
            {
            }

            if (value == null && sharedResources != null)
            {
                // Then the common resources
                value = sharedResources.GetString(name, CultureInfo.CurrentUICulture);
            }

            // For example, a missing name "X" yields the text: String 'X' missing.
            return value ?? string.Format("String '{0}' missing", name);
        }

        internal static ResourceManager LocalResources
        {
            get { return localResources; }
        }

        internal static ResourceManager SharedResources
        {
            get { return sharedResources; }
        }
    }
}
