/*
 * Declares the VC project engine's IUnknown COM interface for rule-based properties: read a value
 * evaluated or unevaluated, set an unevaluated value, or delete a property, with names and values
 * marshalled as BSTRs.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.VCProjectEngine
{
	[ComImport, TypeIdentifier, Guid("E6D70D5A-3095-4F66-A574-22DBD4DEAD77")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVCRulePropertyStorage
	{
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetEvaluatedPropertyValue([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName);
		
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetUnevaluatedPropertyValue([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName);
		
		void SetPropertyValue([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName, [In, MarshalAs(UnmanagedType.BStr)] string bstrUnevaluatedPropertyValue);
		
		void DeleteProperty([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName);
	}
}
