/*
 * Shared constants: the package version string, the DothtmlLangGuid string and the product display
 * name.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Common
{
    public static class VsPackagesConfiguration
    {
        public const string Version = "4.0.603.0";
        public const string DothtmlLangGuid = "86D487B0-7F1D-402B-919B-2C3B4794DEA2";


        public const string ProductName = "DotVVM Visual Studio PRO Extension";
    }
}
