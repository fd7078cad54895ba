/*
 * One piece of message text, which may be a hyperlink with a URL.
 */
using System.Diagnostics.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.Common.Data
{
    public interface ITextMessagePart
    {
        string Text { get; }
        string Url { get; }

        bool IsHyperlink { get; }
    }
}
