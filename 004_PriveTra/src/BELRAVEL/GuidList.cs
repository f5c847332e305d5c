/*
 * Holds the package and command-set GUIDs as strings for attributes, plus the command-set GUID
 * parsed once.
 */
using System;

namespace BELRAVEL
{
    static class GuidList
    {
        public const string guidProDGPackagePkgString = "40df118b-6fad-4ff3-b53b-f3c39b9fe3a8";
        public const string guidProDGPackageCmdSetString = "f440974a-2c60-4d0e-b60a-fd3d188a1269";

        public static readonly Guid guidProDGPackageCmdSet = new Guid(guidProDGPackageCmdSetString);   
    };
}
