/*
 * An error tag that also serves as its own tag span, so one object carries the error type, tooltip
 * and snapshot span.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;

namespace DotVVM.Integration.VisualStudio.ErrorTagging
{
    public class DotvvmMarkupErrorTag : ErrorTag, ITagSpan<IErrorTag>
    {
        public SnapshotSpan Span { get; set; }

        /// <summary>
        /// Returns this object, so span and tag stay together.
        /// </summary>
        public IErrorTag Tag => this;

        public DotvvmMarkupErrorTag(SnapshotSpan span, string errorType, object tooltip) : base(errorType, tooltip)
        {
            this.Span = span;
        }
    }
}
