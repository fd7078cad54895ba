/*
 * Turns a null Type into an ErrorTypeSymbolNotFoundException, so callers can chain it after a type
 * lookup and continue with a non-null result.
 */
using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    public static class TypeChecksExtensions
    {
        #region ----------------- public -----------------
        public static Type ThrowIfErrorSymbolNull(this Type t)
        {
            if (t == null)
            {
                throw new ErrorTypeSymbolNotFoundException();
            }

            return t;
        }
        #endregion ----------------- public -----------------
    }
}
