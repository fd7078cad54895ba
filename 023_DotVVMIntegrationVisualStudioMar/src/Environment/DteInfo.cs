/*
 * An immutable record of three strings (version, locale id and edition), set once in the
 * constructor and stored exactly as given.
 */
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
