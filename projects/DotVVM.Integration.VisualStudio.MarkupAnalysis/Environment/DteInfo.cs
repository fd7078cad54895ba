/*
 * Immutable record of the host environment's version, locale id and edition strings, fixed at
 * construction and exposed read-only.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class DteInfo
    {
        public DteInfo(string version, string localeId, string edition)
        {
            Version = version;
            LocaleId = localeId;
            Edition = edition;
        }

        public string Version { get; }
        public string LocaleId { get; }
        public string Edition { get; }
    }
}
