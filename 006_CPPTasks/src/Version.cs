/*
 * Holds constant version and title strings used as assembly metadata, with warning 429 suppressed
 * around their declarations.
 */
using System;

#pragma warning disable 429
internal static class FXAssembly
{
    internal const string Version = "4.0.0.0";
}

internal static class ThisAssembly
{
    /// <summary>
    /// This number reappears as the third part of InformationalVersion "4.0.20326.1". Keep the two
    /// in step if either changes.
    /// </summary>
    internal const int DailyBuildNumber = 20326;

    internal const string Title = "BELRAVEL.Build.CPPTasks.PSVita.dll";
    internal const string Description = "BELRAVEL.Build.CPPTasks.PSVita.dll";
    internal const string DefaultAlias = "BELRAVEL.Build.CPPTasks.PSVita.dll";
    internal const string InformationalVersion = "4.0.20326.1";
    internal const string Version = "4.0.0.0";
    internal const string Copyright = "© Contoso Games.  All rights reserved.";
}
#pragma warning restore 429
