// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.Collections.Immutable;
using DotVVM.Framework.Compilation.ControlTree;

namespace DotVVM.Framework.Compilation.Directives
{
    /// <summary>What the directives of one markup file say.</summary>
    public class MarkupPageMetadata
    {
        public ImmutableDictionary<string, ImmutableList<IAbstractDirective>> Directives { get; }
        public ImmutableList<NamespaceImport> Imports { get; }
        public IAbstractDirective MasterPageDirective { get; }
        public ImmutableList<InjectedServiceExtensionParameter> InjectedServices { get; }
        public ITypeDescriptor BaseType { get; }
        public ITypeDescriptor ViewModelType { get; }
        public ImmutableList<IPropertyDescriptor> Properties { get; }
        public bool IsMarkupControl { get; }

        public MarkupPageMetadata(ImmutableDictionary<string, ImmutableList<IAbstractDirective>> directives, ImmutableList<NamespaceImport> imports,
            IAbstractDirective masterPageDirective, ImmutableList<InjectedServiceExtensionParameter> injectedServices,
            ITypeDescriptor baseType, ITypeDescriptor viewModelType, ImmutableList<IPropertyDescriptor> properties, bool isMarkupControl)
        {
            Directives = directives;
            Imports = imports;
            MasterPageDirective = masterPageDirective;
            InjectedServices = injectedServices;
            BaseType = baseType;
            ViewModelType = viewModelType;
            Properties = properties;
            IsMarkupControl = isMarkupControl;
        }
    }
}
