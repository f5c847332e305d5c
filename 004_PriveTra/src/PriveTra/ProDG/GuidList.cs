using System;

namespace PriveTra.ProDG
{
	static class GuidList
	{
		// Standard package identity
		public const string guidProDGPackagePkgString = "ea8407e5-2a4a-4b3f-afd0-6e1a5f108403";

		//
		// Guid for the package command set
		//
		public const string guidProDGPackageCmdSetString = "4f46f1c1-86a7-46f5-8038-05934e54f6f5";
		/// <summary>
		/// This must stay in step with the string form above, which is the one used in attribute
		/// arguments.
		/// </summary>
		public static readonly Guid guidProDGPackageCmdSet = new Guid(guidProDGPackageCmdSetString);
	};
}
