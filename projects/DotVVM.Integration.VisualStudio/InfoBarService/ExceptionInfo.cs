/*
 * Holds the text parts of an exception and renders them as one block.
 */
namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    public class ExceptionInfo
    {
        public string ClassName { get; set; }
        public string Message { get; set; }
        public string InnerException { get; set; }
        public string StackTraceString { get; set; }

        /// <summary>
        /// A null InnerException leaves the text ending at the "&lt;---" marker line.
        /// </summary>
        public override string ToString() =>
            ClassName + ": " + Message + "\n"
            + StackTraceString + "\n<---\n" + InnerException?.ToString();
    }
}
