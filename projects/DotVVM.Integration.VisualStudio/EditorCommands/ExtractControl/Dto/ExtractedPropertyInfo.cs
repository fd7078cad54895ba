/*
 * A data holder pairing a property's Roslyn type and name with the markup text and range it came
 * from.
 */
using DotVVM.Framework.Compilation.Parser;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Dto
{
    public class ExtractedPropertyInfo
    {
        public ITypeSymbol Type { get; set; }
        public string Name { get; set; }

        public ITextRange OriginalRange { get; set; }
        public string OriginalMarkupExpression { get; set; }
    }
}
