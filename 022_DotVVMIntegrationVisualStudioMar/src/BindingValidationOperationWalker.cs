/*
 * Walks the Roslyn operation tree of a compiled binding and flags references that cannot run on
 * the client once the binding becomes a Knockout expression. When TranslatedToJavascript is set,
 * any field reference is reported, as is a property whose ProtectAttribute's first constructor
 * argument equals EncryptData's integer value. Each visitor then calls its base method so that
 * nested operations are also visited.
 */
using System.Linq;
using Microsoft.CodeAnalysis.Semantics;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using System.Collections.Generic;
using DotVVM.Framework.ViewModel;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public partial class BindingValidationOperationWalker : OperationWalker
    {
        /// <summary>
        /// Set this before walking. While it is false, neither visitor reports anything.
        /// </summary>
        public bool TranslatedToJavascript { get; set; }

        public override void VisitPropertyReferenceExpression(IPropertyReferenceExpression operation)
        {
            // The enum is compared as an int because the attribute argument's value is read as a
            // constant.
            if (TranslatedToJavascript
                && operation.Property.GetAttributes().Any(a => a.AttributeClass.FullName() == typeof(ProtectAttribute).FullName && a.ConstructorArguments.FirstOrDefault().Value.Apply(((int)ProtectMode.EncryptData).Equals)))
            {
                AddError(operation, "Property marked as Encrypted can not be translated to Knockout binding, because it is not visible on client side.");
            }
            // Without this call, references nested inside this operation would go unchecked.
            base.VisitPropertyReferenceExpression(operation);
        }

        public override void VisitFieldReferenceExpression(IFieldReferenceExpression operation)
        {
            if (TranslatedToJavascript)
            {
                AddError(operation, "Fields can not be translated to Knockout binding, because it is not serialized.");
            }
            base.VisitFieldReferenceExpression(operation);
        }

        public IReadOnlyDictionary<string, BindingParserNode> AnnotatedNodes { get; set; }

        public BindingParserNode RootNode { get; set; }


        /// <summary>
        /// This getter-only list is created with the walker and is never replaced.
        /// </summary>
        public List<BindingError> Errors { get; } = new List<BindingError>();

    }
}
