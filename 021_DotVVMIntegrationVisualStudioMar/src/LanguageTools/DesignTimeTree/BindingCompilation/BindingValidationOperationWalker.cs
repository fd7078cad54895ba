/*
 * Walks a compiled binding's Roslyn operation tree and, when TranslatedToJavascript is set,
 * records a BindingError for each field reference and for each property reference whose
 * ProtectAttribute's first constructor argument equals 2. Set the flag before starting the walk,
 * because it is read during the visits.
 */
using DotVVM.Framework.Compilation.Binding;
using DotVVM.Framework.Compilation.Javascript.Ast;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.ViewModel;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Operations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public partial class BindingValidationOperationWalker : OperationWalker
    {
        /// <summary>
        /// Collects every error found; one walker accumulates errors across all the operations it
        /// visits.
        /// </summary>
        public List<BindingError> Errors { get; } = new List<BindingError>();

        public bool TranslatedToJavascript { get; set; }

        public IReadOnlyDictionary<string, BindingParserNode> AnnotatedNodes { get; set; }

        public BindingParserNode RootNode { get; set; }

        public override void VisitPropertyReference(IPropertyReferenceOperation operation)
        {
            if (
                TranslatedToJavascript &&
                operation.Property.GetAttributes().Any(
                    a => a.AttributeClass.FullName() == typeof(ProtectAttribute).FullName &&
                        a.ConstructorArguments.FirstOrDefault().Value.Apply<object, bool>(((object)2).Equals))
                )
            {
                AddError(operation, "Property marked as Encrypted can not be translated to Knockout binding, because it is not visible on client side.");
            }

            // Calling the base keeps the walk going into the receiver and arguments; otherwise
            // nested references would go unchecked.
            base.VisitPropertyReference(operation);
        }

        public override void VisitFieldReference(IFieldReferenceOperation operation)
        {
            // Any field is flagged, whatever attributes it has.
            if (TranslatedToJavascript)
            {
                AddError(operation, "Fields can not be translated to Knockout binding, because it is not serialized.");
            }

            base.VisitFieldReference(operation);
        }
    }
}
