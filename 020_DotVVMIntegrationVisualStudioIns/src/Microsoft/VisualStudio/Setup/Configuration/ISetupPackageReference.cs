/*
 * COM interface, bound by its GUID, that returns a setup package's identifier and version, with
 * each BSTR marshalled to a .NET string.
 */
using Microsoft.VisualStudio.Setup.Configuration;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Setup.Configuration
{
	[ComImport]
	[Guid("DA8D8A16-B2B6-4487-A2F1-594CCCCD6BF5")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupPackageReference
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetId();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetVersion();
    }
}
