/*
 * Describes a versioned text snapshot that can return its whole text or one range.
 */
using DotVVM.Framework.Compilation.Parser;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    public interface IDothtmlTextProvider
    {
        int Length { get; }

        int Version { get; }

        string GetText();

        string GetText(TextRange range);
    }
}
