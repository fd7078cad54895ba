/*
 * Offers to turn a <select> element into a ComboBox control and to create the view model members
 * it binds to. The provider's actions are SelectReplacementAction instances that carry the text of
 * the select's option children. When invoked, such an action resolves the data context type at the
 * caret. It adds two properties to that class's source, a List<string> filled with the option
 * texts and a string, then saves the change through the workspace. It also records matching
 * DataSource and SelectedValue bindings on the suggestion before the markup is written.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Threading;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Shared.Editor.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    internal class SelectSuggestionProvider : ControlReplacementActionProviderBase
    {
        private ICodeGenerator CodeGenerator { get; }
        
        [ImportingConstructor]
        public SelectSuggestionProvider(IDothtmlCompletionContextProvider completionContextProvider) : base(completionContextProvider)
        {
            // Created once per provider and shared by every action it creates.
            CodeGenerator = new RoslynCodeGenerator();
        }

        protected override HtmlReplacementAction GetSuggestedAction(SuggestedActionContext suggestedActionContext, HtmlReplacementSuggestion suggestion, string prefix)
        {
            // The option texts are captured when the action is created, not when it is invoked.
            var values = LoadOptionValues(suggestedActionContext.Element);

            return new SelectReplacementAction(suggestedActionContext, $"Turn to <{prefix}:{suggestion.NewElementName}>", ActionId, suggestion, prefix, CodeGenerator, values, DothtmlCompletionContextProvider);
        }

        /// <summary>
        /// Reads the inner text of direct option children only. The LINQ query is deferred, so it
        /// runs when the code generator enumerates it.
        /// </summary>
        private IEnumerable<string> LoadOptionValues(ElementNode element)
        {
            return element.Children.Where(e => e.QualifiedName == "option").Select(e => 
                e.GetText(e.InnerRange));
        }

        protected override System.Guid ActionId => new System.Guid("1F7E2079-5C46-4262-80E5-BBB60295CAF3");
        /// <summary>
        /// Only disabled is translated; all other attributes are kept. No ReplacementSpan or
        /// content is set, so the whole element, options included, becomes a self-closing ComboBox.
        /// </summary>
        protected override HtmlReplacementSuggestion GetSuggestion(ElementNode element, ITextBuffer textBuffer)
        {
            var attributes = element.Attributes.ToList();
            var additionalAttributes = new Dictionary<string, string>();

            if (element.GetAttribute("disabled") != null)
            {
                additionalAttributes.Add("Enabled", "false");
                attributes.RemoveAll(a => a.Name == "disabled");
            }
            
            return new HtmlReplacementSuggestion
            {
                NewElementName = "ComboBox",
                NewElementAttributes = additionalAttributes,
                Attributes = attributes,
                Element = element
            };
        }
        protected override bool CanApply(ElementNode element)
        {
            // Any select qualifies, whatever its attributes.
            return element.QualifiedName == "select";
        }

        /// <summary>
        /// Replacement action that writes view model properties before the markup is replaced.
        /// </summary>
        private class SelectReplacementAction : HtmlReplacementAction
        {
            private readonly ICodeGenerator codeGenerator;
            private readonly IEnumerable<string> values;
            public SelectReplacementAction(SuggestedActionContext suggestedActionContext, string displayName,
                System.Guid actionId, HtmlReplacementSuggestion suggestion, string prefix, ICodeGenerator codeGenerator,
                IEnumerable<string> values, IDothtmlCompletionContextProvider provider)
                : base(suggestedActionContext, displayName, actionId, suggestion, prefix, provider)
            {
                this.codeGenerator = codeGenerator;
                this.values = values;
            }

            protected override async Task GenerateCodeAsync(DothtmlFileContext context)
            {
                var dataContextType = await GetDataContextTypeAsync(context);
                // Only a type with a source location can be edited. A type known only from
                // metadata, or no type at all, skips generation, and the ComboBox is written
                // without bindings.
                var dataContextLocation = dataContextType?.Locations.FirstOrDefault(l => l.Kind == LocationKind.SourceFile);

                if (dataContextLocation != null)
                {
                    var oldRoot = Microsoft.CodeAnalysis.CSharp.CSharpExtensions.GetCompilationUnitRoot(dataContextLocation.SourceTree);
                    var roslynWorkspace = context.RoslynWorkspace;

                    var compilation = await context.RoslynProject.GetCompilationAsync();
                    var stringType = compilation.GetSpecialType(SpecialType.System_String);

                    // List`1 is the metadata name of the open generic List<T>. Constructing it
                    // with string gives List<string>.
                    var listType = compilation.GetTypeByMetadataName("System.Collections.Generic.List`1");
                    listType = listType.Construct(stringType);

                    var newRoot = GenerateDataContextList(roslynWorkspace, oldRoot, dataContextType, listType, stringType);

                    SaveGeneratedChanges(context, oldRoot, newRoot);
                }
            }

            /// <summary>
            /// Generates the data context combobox DataSource and Selected value.
            /// </summary>
            private CompilationUnitSyntax GenerateDataContextList(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol dataContextType,
                INamedTypeSymbol listType, INamedTypeSymbol stringType)
            {
                // Tries a base name and numbered variants until the generator accepts one. Trace:
                // if ComboboxDataSource exists, the catch sets index to ComboboxDataSource0 and i
                // to 1. If that also exists, ComboboxDataSource1 is tried, and so on. At most ten
                // names are tried, the base and suffixes 0 to 8. If all clash, the loop ends
                // without adding a DataSource attribute.
                var propName = "ComboboxDataSource";
                var index = propName;

                for (var i = 0; i < 10;)
                {
                    try
                    {
                        root = codeGenerator.AddListProperty<string>(workspace, root, dataContextType, listType, index, true, AccessKind.Public, false, values);
                    }
                    catch (MemberWithSameIdentifierAlreadyExistsException)
                    {
                        index = $"{propName}{i++}";
                        continue;
                    }
                    // The binding names whichever property was added, e.g. {value:
                    // ComboboxDataSource0 }.
                    suggestion.NewElementAttributes.Add("DataSource", "{value: " + index + " }");
                    break;
                }

                // The same naming scheme applies to the selected value, a plain string property.
                propName = "ComboboxSelectedValue";
                index = propName;

                for (var i = 0; i < 10;)
                {
                    try
                    {
                        root = codeGenerator.AddProperty(workspace, root, dataContextType, stringType, index, true, AccessKind.Public, false, false);
                    }
                    catch (MemberWithSameIdentifierAlreadyExistsException)
                    {
                        index = $"{propName}{i++}";
                        continue;
                    }
                    suggestion.NewElementAttributes.Add("SelectedValue", "{value: " + index + " }");
                    break;
                }

                // The returned root carries both additions; GenerateCodeAsync saves it through
                // SaveGeneratedChanges.
                return root;
            }
        }
    }
}
