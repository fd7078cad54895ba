/*
 * Gets Roslyn's internal C# error type through reflection by reading the static UnknownResultType
 * field of ErrorTypeSymbol. When that value is not already an ITypeSymbol, it is converted through
 * its GetITypeSymbol method with no nullable annotation.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;

using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils
{
    public class TypeSymbolHelper
    {
        public static ITypeSymbol? GetErrorTypeSymbol()
        {
            var type = ReflectionHelper.GetInternalType("Microsoft.CodeAnalysis.CSharp", "Microsoft.CodeAnalysis.CSharp.Symbols.ErrorTypeSymbol")
                .ThrowIfErrorSymbolNull();

            return ReflectionHelper.GetStaticField(type, "UnknownResultType") as ITypeSymbol
                ?? ReflectionHelper.InvokeMethod(ReflectionHelper.GetStaticField(type, "UnknownResultType"), "GetITypeSymbol", NullableAnnotation.None) as ITypeSymbol;
        }
    }
}
