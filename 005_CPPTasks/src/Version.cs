internal static class ThisAssembly {
    internal const string Version = "4.0.0.0";
    /// <summary>
    /// The informational version below repeats this build number in its third field: 4.0.20326.1.
    /// </summary>
    internal const int DailyBuildNumber = 20326;
    internal const string Title = "BELRAVEL.Build.CPPTasks.ps3.dll";
    internal const string DefaultAlias = "BELRAVEL.Build.CPPTasks.ps3.dll";
    internal const string Description = "BELRAVEL.Build.CPPTasks.ps3.dll";
    internal const string Copyright = "© Sony Computer Entertainment.  All rights reserved.";
    internal const string InformationalVersion = "4.0.20326.1";
}

internal static class FXAssembly {
    internal const string Version = "4.0.0.0";
}
