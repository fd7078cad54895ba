/*
 * Exception with a fixed message reporting that Roslyn's internal ErrorTypeSymbol could not be
 * found in Microsoft.CodeAnalysis.CSharp, without which type errors cannot be described.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class ErrorTypeSymbolNotFoundException : Exception
    {
        public ErrorTypeSymbolNotFoundException() : base("Internal type ErrorTypeSymbol was not found in assembly: Microsoft.CodeAnalysis.CSharp. \n Perhaps it was moved or renamed. Check DesignTimeDescriptor to find out why. \n This is used to describe type errors and DotVVM markup analysis will not work.") { }
    }
}
