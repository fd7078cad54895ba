using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    public static class TypeChecksExtensions
    {
        /// <summary>
        /// Returns the type unchanged for chaining, throwing ErrorTypeSymbolNotFoundException when
        /// it is null.
        /// </summary>
        public static Type ThrowIfErrorSymbolNull(this Type t)
        {
            if (t == null) throw new ErrorTypeSymbolNotFoundException();
            return t;
        }
    }
}
