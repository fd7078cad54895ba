/*
 * Exception raised when reflection cannot find the C# compiler's internal ErrorTypeSymbol; its
 * message warns that markup analysis cannot work without it.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class ErrorTypeSymbolNotFoundException : Exception
    {
        public ErrorTypeSymbolNotFoundException() : base($"Internal type ErrorTypeSymbol was not found in assembly: Microsoft.CodeAnalysis.CSharp. \n Perhaps it was moved or renamed. Check DesignTimeDescriptor to find out why. \n This is used to describe type errors and DotVVM markup analysis will not work.")
        {
        }
    }
}
