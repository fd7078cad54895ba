/*
 * Offers a quick action that turns an HTML select element into a ComboBox control and copies its
 * remaining attributes across. A disabled attribute becomes Enabled="false". When the action runs,
 * GenerateCode finds the source file of the data context type and builds List<string> and string
 * symbols from the project's compilation. It then adds a list property seeded with the option
 * texts and a string property for the selected value. Each generated property name is bound into
 * the new element as a value binding, and the changed syntax root is passed to
 * SaveGeneratedChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Editor;
using Microsoft.VisualStudio.Text.Editor;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.EditorCommands.Progression;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    internal class SelectSuggestionProvider : ControlReplacementActionProviderBase
    {
        /// <summary>
        /// A single generator is created per provider and passed to every action the provider
        /// builds.
        /// </summary>
        private ICodeGenerator CodeGenerator { get; }

        [ImportingConstructor]
        public SelectSuggestionProvider(IDothtmlCompletionContextProvider completionContextProvider)
            : base(completionContextProvider)
        {
            this.CodeGenerator = new RoslynCodeGenerator();
        }

        protected override HtmlReplacementAction GetSuggestedAction(ITextView textView, Microsoft.VisualStudio.Text.ITextBuffer textBuffer, ElementNode element,
            AttributeNode attribute, int caretPosition, HtmlReplacementSuggestion suggestion, string prefix)
        {
            // The Where/Select query is lazy, so the option texts are read when the generator
            // enumerates them, not here.
            var values = LoadOptionValues(element);
            return new SelectReplacementAction(textView, textBuffer, element, attribute, caretPosition, $"Turn to <{prefix}:{suggestion.NewElementName}>",
                ActionId, suggestion, prefix, this.CodeGenerator, values, this.DothtmlCompletionContextProvider);
        }

        private IEnumerable<string> LoadOptionValues(ElementNode element)
        {
            // Only direct children whose qualified name is exactly "option" count, so options
            // nested in an optgroup are skipped. Each value is the raw inner text, with no
            // trimming.
            return element.Children.Where(e => e.QualifiedName == "option").Select(e => e.GetText(e.InnerRange));
        }

        /// <summary>
        /// A fixed id that identifies this kind of action.
        /// </summary>
        protected override Guid ActionId => new Guid("1F7E2079-5C46-4262-80E5-BBB60295CAF3");

        protected override HtmlReplacementSuggestion GetSuggestion(ElementNode element, Microsoft.VisualStudio.Text.ITextBuffer textBuffer)
        {
            var attributes = element.Attributes.ToList();
            var newStuff = new Dictionary<string, string>();

            // The attribute's value does not matter. RemoveAll matches by name, so every disabled
            // attribute is dropped from the copied list.
            if (element.GetAttribute("disabled") != null)
            {
                newStuff.Add("Enabled", "false");
                attributes.RemoveAll(a => a.Name == "disabled");
            }

            return new HtmlReplacementSuggestion()
            {
                NewElementName = "ComboBox",
                NewElementAttributes = newStuff,
                Attributes = attributes,
                Element = element
            };
        }

        protected override bool CanApply(ElementNode element)
        {
            // The match uses ordinal string equality, so "SELECT" does not qualify.
            return element.QualifiedName == "select";
        }

        private class SelectReplacementAction : HtmlReplacementAction
        {
            private readonly ICodeGenerator codeGenerator;
            /// <summary>
            /// The option texts that seed the generated list property.
            /// </summary>
            private readonly IEnumerable<string> values;

            public SelectReplacementAction(ITextView textView, Microsoft.VisualStudio.Text.ITextBuffer textBuffer, ElementNode element, AttributeNode attributesNode, int caretPosition, string displayName, Guid actionId, HtmlReplacementSuggestion suggestion, string prefix, ICodeGenerator codeGenerator, IEnumerable<string> values, IDothtmlCompletionContextProvider provider) : base(textView, textBuffer, element, attributesNode, caretPosition, displayName, actionId, suggestion, prefix, provider)
            {
                this.codeGenerator = codeGenerator;
                this.values = values;
            }
            protected override async System.Threading.Tasks.Task GenerateCode(DothtmlFileContext context)
            {
                // If the type cannot be resolved or has no source-file location, no C# code is
                // generated.
                var dataContextType = GetDataContextType(context);
                var location = dataContextType?.Locations.FirstOrDefault(l => l.Kind == LocationKind.SourceFile);
                if (location != null)
                {
                    var root = location.SourceTree.GetCompilationUnitRoot();
                    var workspace = context.RoslynWorkspace;
                    var compliation = await context.RoslynProject.GetCompilationAsync();

                    var stringType = compliation.GetSpecialType(SpecialType.System_String);
                    // typeof(List<>).FullName is the metadata name of the open generic List`1.
                    // Construct then closes it over string.
                    var listType = compliation.GetTypeByMetadataName(typeof(List<>).FullName);
                    listType = listType.Construct(stringType);

                    var changedRoot = GenerateDataContextList(workspace, root, dataContextType, listType, stringType);
                    
                    SaveGeneratedChanges(context, root, changedRoot);
                }
            }

            /// <summary>
            ///  Generates the data context list and adds an attribute to the underlying <see cref="ComboBox" />
            /// </summary>
            private CompilationUnitSyntax GenerateDataContextList(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol dataContextType, INamedTypeSymbol listType, INamedTypeSymbol stringType)
            {
                // The first attempt uses the bare name. Each clash sets the next name to base plus
                // the loop index, so the order is bare, then ComboboxDataSource0 up to
                // ComboboxDataSource8, which is ten tries. If all ten clash, the loop ends and no
                // DataSource attribute is added.
                string baseName = "ComboboxDataSource";
                string currentName = baseName;

                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        root = this.codeGenerator.AddListProperty<string>(workspace, root, dataContextType, listType, currentName, addBacking: true, accessKind: AccessKind.None, makeAsync: false, defaultValues: values);
                    }
                    catch (MemberWithSameIdentifierAlreadyExistsException)
                    {
                        currentName = baseName + i;
                        continue;
                    }
                    // The binding is added only after a successful add, so the markup refers to
                    // the name that was actually generated.
                    this.suggestion.NewElementAttributes.Add("DataSource", $"{{value: {currentName} }}");
                    break;
                }

                // Uses the same retry scheme for a string property that holds the chosen option.
                // The two loops are independent, so one may fall back to a numbered name while the
                // other keeps the bare name.
                baseName = "ComboboxSelectedValue";
                currentName = baseName;

                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        root = this.codeGenerator.AddProperty(workspace, root, dataContextType, stringType, currentName, addBacking: true, accessKind: AccessKind.None, makeAsync: false, resetFunction: false);
                    }
                    catch (MemberWithSameIdentifierAlreadyExistsException)
                    {
                        currentName = baseName + i;
                        continue;
                    }
                    this.suggestion.NewElementAttributes.Add("SelectedValue", $"{{value: {currentName} }}");
                    break;
                }
                // The root holds whichever properties were added successfully. GenerateCode saves
                // it.
                return root;
            }
        }
    }
}
