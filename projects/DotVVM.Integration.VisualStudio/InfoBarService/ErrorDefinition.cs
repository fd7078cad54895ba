/*
 * Describes one kind of error for ErrorReportingService: Message and Details are format strings,
 * and the flags choose whether it is shown and which suppress actions appear.
 */
namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    public class ErrorDefinition
    {
        public bool Notify { get; set; } = true;

        public bool AllowByNameSuppress { get; set; } = true;

        public string Name { get; set; }

        public string Message { get; set; }
        
        public string MoreInfoLink { get; set; }

        public bool AllowByMessageSuppress { get; set; }

        public string Details { get; set; }
    }
}
