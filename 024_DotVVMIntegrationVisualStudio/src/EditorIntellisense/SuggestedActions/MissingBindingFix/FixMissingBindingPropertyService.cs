/*
 * Backs the quick fix that adds a missing view-model property for a failing dothtml value binding.
 * Each public method fetches the file's completion context again and looks up the design-time
 * binding and control at the caret, so the check, the display text and the fix each resolve their
 * target from the current buffer on their own. The target class is derived from the binding's
 * resolved identifiers. The property name is the last dotted segment, and its type comes from the
 * binding's expected type or from the control property. PerformFix adds the property through
 * Roslyn, applies the changed solution to the workspace, and then navigates to the new member.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.ControlResolution;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.TypeSystem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingBindingFix
{
    [Export]
    public class FixMissingBindingPropertyService
    {
        [ImportingConstructor]
        public FixMissingBindingPropertyService(IDothtmlCompletionContextProvider completionContextProvider, IWorkspaceAdapter workspaceAdapter)
        {
            CodeGenerator = new RoslynCodeGenerator();
            
            CompletionContextProvider = completionContextProvider;
            WorkspaceAdapter = workspaceAdapter;
        }

        public IDothtmlCompletionContextProvider CompletionContextProvider { get; }

        public ICodeGenerator CodeGenerator { get; }
        public IWorkspaceAdapter WorkspaceAdapter { get; }

        /// <summary>
        /// Checks run in this order: a binding with text lies under the caret, it is not a command
        /// binding, it has errors, a data-context type can be derived and is declared in a source
        /// file, and that type lacks a matching property. A null context or tree makes the binding
        /// null, so the result is false.
        /// </summary>
        public bool CanApply(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            var context = CompletionContextProvider.GetContext(textBuffer);
            var tree = context?.DesignTimeTree;
            var binding = GetBindingAtPosition(tree, caretPosition);
            if (binding?.Value == null)
            {
                return false;
            }
            if (typeof(ICommandBinding).IsAssignableFrom(binding.BindingType))
            {
                // don't show the suggestion for command bindings
                return false;
            }
            var bindingErrors = binding.Errors;
            if (bindingErrors == null || !bindingErrors.Any())
            {
                return false;
            }
            var control = GetControlAtPosition(tree, caretPosition);
            var dataContext = GetDataContextForProperty(context, control, binding);

            // Types from referenced assemblies have only metadata locations, so there would be no
            // source file to edit.
            if (dataContext == null || !dataContext.Locations.Any(l => l.Kind == LocationKind.SourceFile))
            {
                return false;
            }
            
            return !PropertyAlreadyExists(dataContext, binding); 
        }

        public async Task PerformFix(ITextView textView, ITextBuffer textBuffer, ElementNode element, AttributeNode attributesNode, int caretPosition)
        {
            var context = CompletionContextProvider.GetContext(textBuffer);
            var tree = context?.DesignTimeTree;
            var control = GetControlAtPosition(tree, caretPosition);
            var binding = GetBindingAtPosition(tree, caretPosition);
            var dataContext = GetDataContextForProperty(context, control, binding);
            // Only the last segment names the new property, so Customer.Address.Street gives
            // Street; the earlier segments decide the target class.
            var propertyName = binding.Value.Split('.').Last();

            // The existence check is repeated at invocation time, so an existing matching property
            // stops the fix before any edit is made.
            if (PropertyAlreadyExists(dataContext, binding))
            {
                return;
            }

            var expectedType = GetExpectedType(context, control, attributesNode, binding);

            // A partial type may be declared in several files; the first source-file location
            // decides which syntax tree receives the property.
            var typeDescriptor = dataContext.Locations.First(l => l.Kind == LocationKind.SourceFile)?.SourceTree;
            var documentId = context?.RoslynProject.Solution.GetDocumentId(typeDescriptor);
            var node = typeDescriptor.GetCompilationUnitRoot();
            var newRoot = CodeGenerator.AddProperty(context?.RoslynWorkspace, node, dataContext, expectedType, propertyName, true, AccessKind.Public, false, false);
            // Roslyn's TryApplyChanges fails when the workspace has moved on from the solution the
            // edit was built on; in that case no navigation happens.
            if (ReplaceSyntaxTree(context, documentId, newRoot))
            {
                await TryGoToAndRename(context, documentId, dataContext, propertyName);
            }
        }

        public string GetClassName(ITextBuffer textBuffer, int caretPosition)
        {
            var context = CompletionContextProvider.GetContext(textBuffer);

            var control = GetControlAtPosition(context?.DesignTimeTree, caretPosition);
            var binding = GetBindingAtPosition(context?.DesignTimeTree, caretPosition);
            var dataContext = GetDataContextForProperty(context, control, binding);

            return dataContext?.Name;
        }

        public string GetPropertySignature(ITextBuffer textBuffer, int caretPosition, AttributeNode attributeNode)
        {
            var context = CompletionContextProvider.GetContext(textBuffer);
            var control = GetControlAtPosition(context?.DesignTimeTree, caretPosition);
            var binding = GetBindingAtPosition(context?.DesignTimeTree, caretPosition);

            var expectedType = GetExpectedType(context, control, attributeNode, binding);

            var propertyName = binding.Value.Split('.').Last();

            // Produces display text such as "string Street"; when no type is found, the text
            // starts with a space.
            return $"{expectedType?.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat)} {propertyName}";
        }

        /// <summary>
        /// The tree is dereferenced without a null check, so callers need a context that has a
        /// tree.
        /// </summary>
        private DesignTimeContentNode GetControlAtPosition(DesignTimeTree designTimeTree, int caretPosition)
        {
            return designTimeTree.Root.FindControl(caretPosition);
        }

        private DesignTimeBinding GetBindingAtPosition(DesignTimeTree designTimeTree, int caretPosition)
        {
            if (designTimeTree == null)
            {
                return null;
            }
            // The first binding whose dothtml node spans the caret wins.
            return designTimeTree.Bindings.FirstOrDefault(b => b.DothtmlNode.ContainsPosition(caretPosition));
        }

        /// <summary>
        /// The type the binding compiler expects is preferred. Otherwise the control property whose
        /// name equals the attribute's name supplies the type, and First throws if the control has
        /// no such property.
        /// </summary>
        private ITypeSymbol GetExpectedType(DothtmlFileContext context, DesignTimeContentNode control, AttributeNode attributesNode, DesignTimeBinding binding)
        {
            if (binding.ExpectedType != null)
            {
                return binding.ExpectedType.Symbol;
            }
            return context.ControlResolver.EnsureDesignTime(control.Metadata.AllProperties.First(p => p.Name == attributesNode.Name).PropertyType).Symbol;
        }

        /// <summary>
        /// Member names are compared with the binding's whole Value text, not only its last dotted
        /// segment.
        /// </summary>
        private bool PropertyAlreadyExists(ITypeSymbol dataContext, DesignTimeBinding binding)
        {
            if (dataContext.GetMembers().OfType<IPropertySymbol>().FirstOrDefault(m => m.Name == binding.Value) != null)
            {
                //property already exists
                return true;
            }
            return false;
        }

        private bool ReplaceSyntaxTree(DothtmlFileContext context, DocumentId documentId, CompilationUnitSyntax newRoot)
        {
            var oldDocument = context.RoslynProject.Solution.GetDocument(documentId);
            var newDocument = oldDocument.WithSyntaxRoot(newRoot);
            return context.RoslynWorkspace.TryApplyChanges(newDocument.Project.Solution);
        }

        /// <summary>
        /// The document is read again from CurrentSolution because the snapshot held by the context
        /// predates the added property. The class is matched by simple name within that file, and
        /// Single throws unless exactly one member has the generated name. The method then only
        /// navigates to that definition.
        /// </summary>
        private async Task TryGoToAndRename(DothtmlFileContext context, DocumentId documentId, ITypeSymbol dataContext, string propertyName)
        {
            var document = context.RoslynWorkspace.CurrentSolution.GetDocument(documentId);

            var model = await document.GetSemanticModelAsync();
            var propertyNode = model.SyntaxTree.GetCompilationUnitRoot().DescendantNodes().OfType<ClassDeclarationSyntax>()
                .First(c => c.Identifier.ValueText == dataContext.Name);

            var symbol = model.GetDeclaredSymbol(propertyNode).GetMembers(propertyName).Single();

            WorkspaceAdapter.TryGoToDefinition(symbol, document.Project, CancellationToken.None);
        }

        /// <summary>
        /// Exactly one unresolved identifier is allowed, and it is the property to create. For
        /// binding Street with Street unknown, nothing resolves, so the control's data-context type
        /// is the target. For Customer.Street, where Customer resolves to a property of source type
        /// CustomerDTO, CustomerDTO is the target. Any other case, such as two unresolved
        /// identifiers, gives null.
        /// </summary>
        private ITypeSymbol GetDataContextForProperty(DothtmlFileContext context, DesignTimeContentNode control, DesignTimeBinding binding)
        {
            var lastSymbol = binding.ResolvedIdentifiers.LastOrDefault(s => !(s.Symbol is IErrorTypeSymbol));
            var errorSymbolsCount = binding.ResolvedIdentifiers.Count(i => i.Symbol is IErrorTypeSymbol);
            if (lastSymbol == null)
            {
                if (errorSymbolsCount != 1)
                {
                    return null;
                }
                return context?.ControlResolver?.EnsureDesignTime(control?.DataContextTypeStack?.DataContextType)?.Symbol;
            }
            if (lastSymbol.Symbol is IPropertySymbol property &&
                property.Type.Locations.Any(l => l.Kind == LocationKind.SourceFile) &&
                errorSymbolsCount == 1)
            {
                return property.Type;
            }
            return null;
        }
    }
}
