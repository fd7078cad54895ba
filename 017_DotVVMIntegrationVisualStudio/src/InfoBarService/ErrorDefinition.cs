/*
 * Holds the data that describes an error: name, message, an optional link and details, plus flags,
 * two of which default to true.
 */
namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    public class ErrorDefinition
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public string MoreInfoLink { get; set; }
        public bool AllowByMessageSuppress { get; set; }
        public bool AllowByNameSuppress { get; set; } = true;
        public string Details { get; set; }
        public bool Notify { get; set; } = true;
    }
}
