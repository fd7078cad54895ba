using Microsoft.VisualStudio.Setup.Configuration;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Setup.Configuration
{
	/// <summary>
	/// Extends the base instance interface. The inherited methods come first in the vtable, then
	/// these in the order shown.
	/// </summary>
	[ComImport]
	[Guid("89143C9A-05AF-49B0-B717-72E218A2185C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISetupInstance2 : ISetupInstance
	{
		/// <summary>
		/// Gets the instance identifier.
		/// </summary>
		/// <returns>The instance identifier.</returns>
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetInstanceId();

		/// <summary>
		/// Gets the state of the instance.
		/// </summary>
		/// <returns>A bitmask of the InstanceState enumeration values that are supported by the caller.</returns>
		[return: MarshalAs(UnmanagedType.U4)]
		InstanceState GetState();

		/// <summary>
		/// Gets an array of package references registered to the instance.
		/// </summary>
		/// <returns>An array of package references registered to the instance.</returns>
		/// <remarks>
		/// <para>Gets an array of package references registered to the instance. These can be used to take dependencies or detect what was installed.</para>
		/// <para>If no packages are registered, a zero length array is returned.</para>
		/// </remarks>
		[return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = System.Runtime.InteropServices.VarEnum.VT_UNKNOWN)]
		ISetupPackageReference[] GetPackages();

		/// <summary>
		/// Gets a property store of the product packages, language resource packages, etc.
		/// </summary>
		/// <returns>A property store containing the product packages, language resource packages, etc.</returns>
		ISetupPropertyStore GetProperties();
	}
}
