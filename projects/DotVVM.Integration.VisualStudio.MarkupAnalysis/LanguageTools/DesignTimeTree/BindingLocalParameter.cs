/*
 * Describes one named parameter that a design-time binding can use. Its Roslyn type symbol is
 * taken from the given descriptor. The parameter may come from a binding extension parameter, and
 * it inherits only when that parameter does. Because it is a record, equality compares all four
 * stored properties.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    [System.Diagnostics.DebuggerDisplay("{" + nameof(Name) + "}: {" + nameof(Type) + ".Name}")]
    public record BindingLocalParameter
    {
        public string Name { get; }

        public ITypeSymbol Type { get; }

        public DesignTimeTypeDescriptor TypeDescriptor { get; }

        public BindingExtensionParameter OriginalExtensionParameter { get; }
        public bool IsExtensionParameter => OriginalExtensionParameter is not null;
        public bool Inherit => OriginalExtensionParameter?.Inherit ?? false;

        public BindingLocalParameter(string name, DesignTimeTypeDescriptor typeDescriptor, BindingExtensionParameter? originalExtensionParameter = null)
        {
            Name = name;
            // A null descriptor leaves both Type and TypeDescriptor null despite the
            // null-forgiving operators.
            Type = typeDescriptor?.Symbol!;
            TypeDescriptor = typeDescriptor!;
            OriginalExtensionParameter = originalExtensionParameter;
        }
    }
}
