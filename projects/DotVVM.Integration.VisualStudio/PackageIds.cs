/*
 * Numeric command and menu IDs for the package, kept as constants so code can refer to them by
 * name.
 */
namespace DotVVM.Integration.VisualStudio
{
    /// <summary>
    /// Command and menu identifiers of the package.
    /// </summary>
    internal sealed class PackageIds
    {
        public const int IDVisualStudioHTMLDocumentContextMenu = 0x0001;
        public const int DothtmlContextMenu_RefactorGroup = 0x0100;
        public const int TopMenu = 0x3001;
        public const int ShowDocs = 0x0002;
        public const int ShowOptions = 0x0003;
        public const int ShowAbout = 0x0004;
        public const int CheckUpdates = 0x0005;
        public const int ReportingButton = 0x0007;
        public const int BuyCommercial = 0x0008;
        public const int Rename = 0x0010;
        public const int ExtractTextToResource = 0x0020;
        public const int ExtractControl = 0x0021;
        /// <summary>
        /// This shares the value 0x0001 with IDVisualStudioHTMLDocumentContextMenu.
        /// </summary>
        public const int HelpMenuGroupCmd = 0x0001;
    }
}
