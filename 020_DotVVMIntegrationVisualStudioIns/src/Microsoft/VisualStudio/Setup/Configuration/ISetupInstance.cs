using Microsoft.VisualStudio.Setup.Configuration;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Setup.Configuration
{
    /// <summary>
    /// Methods are bound by position in the vtable, so they must not be reordered, removed or have
    /// others inserted between them.
    /// </summary>
    [ComImport]
	[Guid("B41463C3-8866-43B5-BC33-2B0676F7F42E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISetupInstance
	{
		/// <summary>
		/// Gets the instance identifier (should match the name of the parent instance directory).
		/// </summary>
		/// <returns>The instance identifier.</returns>
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetInstanceId();

		/// <summary>
		/// Gets the local date and time when the installation was originally installed.
		/// </summary>
		/// <returns>The local date and time when the installation was originally installed.</returns>
		System.Runtime.InteropServices.ComTypes.FILETIME GetInstallDate();

		/// <summary>
		/// Gets the name of the installation.
		/// </summary>
		/// <returns>The installation name.</returns>
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetInstallationName();

		/// <summary>
		/// Gets the path to the installation root of the product.
		/// </summary>
		/// <returns>The installation path.</returns>
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetInstallationPath();

		/// <summary>
		/// Gets the version of the product installed in this instance.
		/// </summary>
		/// <returns>The installation version.</returns>
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetInstallationVersion();

		/// <summary>
		/// Gets the description of the product installed in this instance.
		/// </summary>
		/// <param name="lcid">The LCID for the display text.</param>
		/// <returns>The description.</returns>
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDisplayName([In, MarshalAs(UnmanagedType.U4)] int lcid = 0);
	}
}
