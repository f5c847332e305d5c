/*
 * Defines the default ways a debug session can begin: start, step into, step over, or run to the
 * cursor.
 */
using System.Windows.Forms;

using System.Diagnostics.CodeAnalysis;

using Microsoft.CSharp;
using Microsoft.Win32;

using Microsoft;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.VCProjectEngine;
using EnvDTE;
using EnvDTE80;
using System.ComponentModel.Design;

namespace BrineRel
{
	//
	// Default debugging modes 
	//
	public enum DebugType : int
	{
		/// <summary>
		/// Plain ordinals, not flags: 3 equals 1|2.
		/// </summary>
		START = 0,
		STEPINTO = 1,
		STEPOVER = 2,
		RUNTOCURSOR = 3
	}
}
