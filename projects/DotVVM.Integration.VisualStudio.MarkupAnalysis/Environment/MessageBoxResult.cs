namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    /// <summary>
    /// The user's answer to IReportingService.ReportQuestion; the values are those of the WPF
    /// message box result, which the reporting service casts to this type.
    /// </summary>
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }
}
