/*
 * Pairs a markup text range with an error message; ToString renders the range's display form, a
 * space, then the message.
 */
using System;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging
{
    public record ErrorInfo : TagInfo
    {
        public string Message { get; }

        /// <summary>
        /// The range is passed to the TagInfo base, which exposes it as Range.
        /// </summary>
        public ErrorInfo(TextRange range, string message) : base(range)
        {
            Message = message;
        }

        public override string ToString() => Range.ToDisplayString() + " " + Message;
    }
}
