namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    using System;

    /// <summary>
    /// Exception that is thrown when someone moves or renames class ErrorTypeSymbol used in design time compilation.
    /// </summary>
    public class ErrorTypeSymbolNotFoundException : Exception
    {
        /// <summary>
        /// The message is fixed, so callers pass no details. Design-time type errors are described
        /// through the internal ErrorTypeSymbol type.
        /// </summary>
        public ErrorTypeSymbolNotFoundException()
            : base(
                "Internal type ErrorTypeSymbol was not found in assembly: Microsoft.CodeAnalysis.CSharp. \n" +
                " Perhaps it was moved or renamed. Check DesignTimeDescriptor to find out why. \n" +
                " This is used to describe type errors and DotVVM markup analysis will not work.")
        {
        }
    }
}
