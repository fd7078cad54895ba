/*
 * Finds references inside a binding of markup being moved into a new control, and describes each
 * as a property for that control to expose. GetProperties walks the binding's resolved identifiers
 * that match its scope parameters. A _control member becomes a property directly. _parent,
 * _parentN and _root are turned into step-back counts and passed to
 * AugmentExportedPropertiesForScopeStepBackParameter, which compares them with the depth of the
 * extracted root's data context stack. Each result carries a name, the resolved type, the absolute
 * text range to replace and the markup expression the new property should receive.
 */
namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    using System.Collections.Generic;
    using System.Linq;
    using DotVVM.Framework.Compilation.ControlTree.Resolved;
    using DotVVM.Framework.Compilation.Parser;
    using DotVVM.Framework.Compilation.Parser.Binding.Parser;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.AnalysisSession.SupportServices;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Semantics;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.MarkupTokenization;
    using Microsoft.CodeAnalysis;
    using System.ComponentModel.Composition;

    [Export]
    public class ExtractedPropertyProvider
    {
        /// <summary>
        /// Root node of the extracted markup; the depth of its data context stack marks where the
        /// new control's own contexts begin.
        /// </summary>
        private readonly DesignTimeContentNode rootExtractedControl;

        public ExtractedPropertyProvider(DesignTimeContentNode rootExtractedControl)
        {
            this.rootExtractedControl = rootExtractedControl;
        }

        public List<ExtractedPropertyInfo> GetProperties(DesignTimeBinding binding)
        {
            var extractedProperties = new List<ExtractedPropertyInfo>();
            // Scope parameters of the binding, keyed by name; only identifiers named like one of
            // these keys are inspected below.
            var scopeParameters = ExpressionResolverHelper.GetParameters(binding, false);
            foreach (var p in binding.ResolvedIdentifiers.Where(
                i => scopeParameters.Select(p => p.Key).Contains(i.BindingParserNode.As<IdentifierNameBindingParserNode>()?.Name ?? "")))
            {
                var identifierName = GetIdentifierName(p);
                if (identifierName == "_control")
                {
                    // For _control, the property comes from the member after it, so _control.Text
                    // yields the name Text and the expression "value: _control.Text".
                    var accessedMember = binding.GetAccessedMemberIdentifier(p);
                    extractedProperties.Add(new ExtractedPropertyInfo()
                    {
                        Name = InventPropertyName(binding, accessedMember),
                        Type = GetIdentifierResultOrDefault(accessedMember),
                        OriginalRange = GetAbsoluteRange(binding, accessedMember),
                        OriginalMarkupExpression = $"value: {identifierName}.{GetIdentifierName(accessedMember)}"
                    });
                }
                if (identifierName == "_parent")
                {
                    AugmentExportedPropertiesForScopeStepBackParameter(extractedProperties, binding, p, 1);
                }
                // Matches numbered forms such as _parent2; bare _parent fails the length check and
                // is handled above. An unparsable suffix leaves stepBackSteps at 0.
                if (identifierName.StartsWith("_parent") && identifierName.Length > "_parent".Length)
                {
                    int.TryParse(identifierName.Substring("_parent".Length), out var stepBackSteps);
                    AugmentExportedPropertiesForScopeStepBackParameter(extractedProperties, binding, p, stepBackSteps);
                }
                if (identifierName == "_root")
                {
                    // _root steps back through every data context of the binding, so its count
                    // equals the full stack depth.
                    var resolvedContextCount = binding.GetDataContext().Count();
                    AugmentExportedPropertiesForScopeStepBackParameter(extractedProperties, binding, p, resolvedContextCount);
                }
            }

            return extractedProperties;
        }

        private void AugmentExportedPropertiesForScopeStepBackParameter(List<ExtractedPropertyInfo> extractedProperties, DesignTimeBinding binding, ResolvedExpressionNode resolvedExpression, int contextStepBackCount)
        {
            var resolvedContextCount = binding.GetDataContext().Count();
            var extractedContextCount = rootExtractedControl.DataContextTypeStack.CastTo<DesignTimeDataContextStack>().Count();

            // Counts the contexts that lie between the extracted root and the binding. A step back
            // no larger than this stays inside the extracted markup and needs no property.
            // Example: binding depth 4 and extracted root depth 2 give 2; _parent3 exceeds that
            // and becomes "value: _parent1" on the outer page.
            var inheritedContextCount = resolvedContextCount - extractedContextCount;
            var identifierName = GetIdentifierName(resolvedExpression);
            if (inheritedContextCount < contextStepBackCount)
            {
                extractedProperties.Add(new ExtractedPropertyInfo()
                {
                    Name = InventPropertyName(binding, resolvedExpression),
                    Type = GetIdentifierResultOrDefault(resolvedExpression),
                    OriginalRange = GetAbsoluteRange(binding, resolvedExpression),
                    OriginalMarkupExpression = $"value: _parent{contextStepBackCount - inheritedContextCount}"
                });
            }
        }

        private static ITextRange GetAbsoluteRange(DesignTimeBinding binding, ResolvedExpressionNode resolvedExpression)
        {
            // Parser node positions are relative to the binding expression, so they are shifted by
            // its start position to address the document.
            return resolvedExpression.BindingParserNode.Offset(binding.ExpressionRange.StartPosition);
        }

        private static string GetIdentifierName(ResolvedExpressionNode resolvedExpression)
        {
            // Falls back to a markup comment placeholder when the node has no name.
            return resolvedExpression.BindingParserNode.As<IdentifierNameBindingParserNode>().Name ?? "<%-- Todo: change me --%>";
        }

        public string InventPropertyName(DesignTimeBinding binding, ResolvedExpressionNode identifier)
        {
            var identifierName = GetIdentifierName(identifier);

            // Scope parameters such as _root prefer the name of the resolved type, for example
            // OrderViewModel; without a resolved type, _root becomes Root. Other identifiers keep
            // their own name.
            if (identifierName.StartsWith("_") && identifierName.Length > 1)
            {
                var templateProperty = identifierName.Substring(1).FirstCharToUpper();
                var realMemberName = GetIdentifierResultOrDefault(identifier)?.Name;
                return realMemberName ?? templateProperty;
            }
            return identifierName;
        }

        private static ITypeSymbol GetIdentifierResultOrDefault(ResolvedExpressionNode identifier)
        {
            // Returns the type of a property or field, or a method's return type; null when the
            // symbol is none of these.
            return identifier.Symbol
                .As<IPropertySymbol>()?.Type ?? identifier.Symbol
                .As<IFieldSymbol>()?.Type ?? identifier.Symbol
                .As<IMethodSymbol>()?.ReturnType;
        }
    }

    /// <summary>
    /// Type may be null when no symbol resolved; OriginalRange is absolute within the document.
    /// </summary>
    public class ExtractedPropertyInfo
    {
        public ITypeSymbol Type { get; set; }
        public string Name { get; set; }
        public ITextRange OriginalRange { get; set; }
        public string OriginalMarkupExpression { get; set; }
    }
}
