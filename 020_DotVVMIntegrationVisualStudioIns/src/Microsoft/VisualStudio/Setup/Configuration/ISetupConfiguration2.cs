using Microsoft.VisualStudio.Setup.Configuration;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Setup.Configuration
{
	/// <summary>
	/// COM interop declaration. The Guid and the method order must match the native interface
	/// exactly, because calls are made by vtable slot.
	/// </summary>
	[ComImport]
	[Guid("26AAB78C-4A60-49D6-AF3B-3C35BC93365D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISetupConfiguration2 : ISetupConfiguration
	{
		/// <summary>
		/// Gets an enumerator of all instances.
		/// </summary>
		/// <returns>An enumerator of all instances.</returns>
		/// <remarks>
		/// <para>Gets an enumerator of installed instances. The enumerator will only return composed instances.</para>
		/// </remarks>
		[return: MarshalAs(UnmanagedType.Interface)]
		IEnumSetupInstances EnumAllInstances();
	}
}
