/*
 * Records a directive that declares a typed attribute, keeping its parsed type, name and
 * initializer syntax nodes. A freshly generated Id tells instances apart, and the resolved type
 * descriptor is filled in later through the settable Type property.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimeDirectiveAttributeReference : IAbstractDirectiveAttributeReference
    {
        public string Id { get; }

        public TypeReferenceBindingParserNode TypeSyntax { get; }

        public IdentifierNameBindingParserNode NameSyntax { get; }

        public BindingParserNode Initializer { get; }

        ITypeDescriptor IAbstractDirectiveAttributeReference.Type => Type;

        /// <summary>
        /// Starts unset; the explicit interface member returns this same value, so it reads null
        /// until something assigns it.
        /// </summary>
        public DesignTimeTypeDescriptor Type { get; set; }

        public DesignTimeDirectiveAttributeReference(
            TypeReferenceBindingParserNode typeSyntax,
            IdentifierNameBindingParserNode nameSyntax,
            BindingParserNode initializer)
        {
            // A new GUID per instance means two references built from identical syntax still get
            // different Ids.
            this.Id = System.Guid.NewGuid().ToString();
            this.TypeSyntax = typeSyntax;
            this.NameSyntax = nameSyntax;
            this.Initializer = initializer;
        }

    }
}
