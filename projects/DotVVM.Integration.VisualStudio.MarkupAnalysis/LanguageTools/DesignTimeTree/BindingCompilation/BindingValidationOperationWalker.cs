/*
 * Walks the Roslyn operation tree of a binding expression and records a BindingError for each
 * member access that cannot go to Knockout when TranslatedToJavascript is set. Flagged accesses
 * are properties with a ProtectAttribute whose first constructor argument equals
 * ProtectMode.EncryptData, and fields not declared in an enum. Errors accumulate across visits,
 * and AnnotatedNodes and RootNode decide which binding text each error covers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.ViewModel;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Operations;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public partial class BindingValidationOperationWalker : OperationWalker
    {
        public bool TranslatedToJavascript { get; set; }
        public IReadOnlyDictionary<string, BindingParserNode> AnnotatedNodes { get; set; }
        public List<BindingError> Errors { get; } = new List<BindingError>();
        public BindingParserNode RootNode { get; set; }

        public override void VisitPropertyReference(IPropertyReferenceOperation operation)
        {
            // Attributes are matched by full type name, and only the first constructor argument is
            // compared with EncryptData, so other protect modes raise no error.
            Func<AttributeData, bool> IsProtectedAttribute = a =>
                a.AttributeClass.FullName() == typeof(ProtectAttribute).FullName &&
                a.ConstructorArguments.FirstOrDefault().Value.Apply(d => ((int)ProtectMode.EncryptData).Equals(d));

            if (TranslatedToJavascript &&
                operation.Property.GetAttributes().Any(IsProtectedAttribute))
            {
                AddError(operation, "Property marked as Encrypted cannot be translated to Knockout binding, because it is not visible on client side.");
            }


            // Calling the base visit continues into the instance expression, so nested accesses
            // such as a.B.C are checked too.
            base.VisitPropertyReference(operation);
        }


        public override void VisitFieldReference(IFieldReferenceOperation operation)
        {
            // Enum members are fields in Roslyn, so this exempts enum constants; a field with no
            // containing type still counts as non-enum.
            var isEnum = operation.Member.ContainingType?.TypeKind == TypeKind.Enum;

            if (TranslatedToJavascript && !isEnum)
            {
                AddError(operation, "Fields cannot be translated to Knockout binding, because it is not serialized.");
            }

            base.VisitFieldReference(operation);
        }

        /// <summary>
        /// The error covers the binding node the operation was translated from, or the whole
        /// binding when its syntax maps to none.
        /// </summary>
        private void AddError(IOperation operation, string message)
        {
            var key = operation.Syntax.GetAnnotationInherited(ExpressionTranslatorBase.AnnotationKind);
            // Falls back to RootNode when there is no key, no AnnotatedNodes, or no node stored
            // under the key.
            var node = key != null && AnnotatedNodes != null && AnnotatedNodes.TryGetValue(key, out var annotatedNode) ? annotatedNode : RootNode;
            Errors.Add(new BindingError(message, node.ToTrimmedTextRange()));
        }
    }
}
