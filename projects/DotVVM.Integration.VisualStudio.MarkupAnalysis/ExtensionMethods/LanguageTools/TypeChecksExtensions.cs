using System;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    /// <summary>
    /// A collection of extension methods to make type checking
    /// syntax more readable.
    /// </summary>
    public static class TypeChecksExtensions
    {
        /// <summary>
        /// Throws a customized exception if the specified type
        /// is not recognized by Rosyln.
        /// </summary>
        public static Type ThrowIfErrorSymbolNull(this Type t)
        {
            // A null type is reported as the dedicated exception so callers can catch this case
            // apart from other failures.
            if (t == null)
                throw new ErrorTypeSymbolNotFoundException();
            return t;
        }
    }
}
