/*
 * Decides whether a "generate command" action fits a dothtml attribute and, when it is invoked,
 * adds a new method to the view model class behind the control and wires it into the markup.
 * CanApplyAsync and GenerateCommandAsync resolve the same chain: the completion context from the
 * text buffer, the design-time control at the element's start, the attribute's bindable property,
 * and then the data context's type symbol and its first source-file syntax tree.
 * GenerateCommandAsync then builds the method with the Roslyn code generator, trying numbered
 * names when a name is taken. It applies the new root to the workspace, rewrites the attribute
 * value to a command binding, and then navigates to the method and starts an inline rename. The
 * tree must be applied before the rename, because the rename looks the method up by name in the
 * workspace's current solution.
 */
using System.ComponentModel.Composition;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Threading;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using Microsoft.CodeAnalysis.CSharp;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad
{
    /// <summary>
    /// Exported under its own class type, so the suggestion provider imports it by class rather
    /// than through an interface.
    /// </summary>
    [Export(typeof(GenerateCommandService))]
    public class GenerateCommandService
    {
        public ICodeGenerator CodeGenerator { get; }
        public IDothtmlCompletionContextProvider CompletionContextProvider { get; }
        public IInlineRenameServiceProxy InlineRenameService { get; }
        public IWorkspaceAdapter WorkspaceAdapter { get; }

        [ImportingConstructor]
        public GenerateCommandService(IDothtmlCompletionContextProvider completionContextProvider, IWorkspaceAdapter workspaceAdapter, IInlineRenameServiceProxy inlineRenameService)
        {
            // The code generator is created here rather than imported, so each instance of this
            // service owns its own RoslynCodeGenerator.
            CodeGenerator = new RoslynCodeGenerator();
            CompletionContextProvider = completionContextProvider;
            InlineRenameService = inlineRenameService;
            WorkspaceAdapter = workspaceAdapter;
        }

        public async Task<bool> CanApplyAsync(ITextBuffer textBuffer, ElementNode element, AttributeNode attribute)
        {
            var context = await CompletionContextProvider.GetContextAsync(textBuffer);
            var control = await FindControlAsync(element, context);
            if (control == null)
            {
                return false;
            }

            var property = FindProperty(attribute, control);

            if (property == null)
            {
                return false;
            }

            //if expression is Binding
            if (IsBinding(attribute.Value))
            {
                return false;
            }

            // Only the simple metadata name is compared with that of Command, not the namespace. A
            // property type that resolves to no symbol makes the comparison unequal, so the action
            // is refused.
            if (context?.TypeFinder.EnsureDesignTime(property?.PropertyType).Symbol?.MetadataName != typeof(Command).Name)
            {
                return false;
            }

            // The new method is written into the data context's source tree, so a type that is
            // known only from metadata is refused. For a type declared in several places, only the
            // first source-file location is used.
            if (GetDataContextForControl(context, control).Locations.FirstOrDefault(l => l.Kind == LocationKind.SourceFile)?.SourceTree == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats the CanApplyAsync lookups and returns without changing anything if one of them
        /// fails. It does not check again whether the value is already a binding or whether the
        /// property is a Command.
        /// </summary>
        public async Task GenerateCommandAsync(ITextBuffer textBuffer, ElementNode element, AttributeNode attribute, CommandType type)
        {
            var context = await CompletionContextProvider.GetContextAsync(textBuffer);
            var control = await FindControlAsync(element, context);
            if (control == null)
            {
                return;
            }

            var property = FindProperty(attribute, control);

            if (property == null)
            {
                return;
            }

            var dataContext = GetDataContextForControl(context, control);

            var syntaxTree = dataContext.Locations.FirstOrDefault(l => l.Kind == LocationKind.SourceFile)?.SourceTree;

            if (syntaxTree == null)
            {
                return;
            }

            // The document id is taken from the original tree because it still identifies the
            // document after the root has been replaced, and both ReplaceSyntaxTree and the rename
            // look the document up by it.
            var documentId = context.RoslynWorkspace.CurrentSolution.GetDocumentId(syntaxTree);

            var returnType = await GetTypeSymbolAsync(context, type);

            // For example, a control type named Button and a property named Click give
            // "ButtonClick". If that name is taken, RetryGenerateMethod tries "ButtonClick1",
            // "ButtonClick2" and so on.
            var baseName = control.Metadata.Type.Name + property.Name;

            // Item1 is the rewritten compilation unit and Item2 is the method name that was
            // finally accepted.
            var generateResult = GenerateMethod(context, syntaxTree.GetCompilationUnitRoot(), dataContext, returnType, baseName);

            // The workspace is updated before the markup edit and the rename, because the rename
            // reads the method back from CurrentSolution.
            ReplaceSyntaxTree(context, documentId, generateResult.Item1);

            //Assign command to property in html.

            textBuffer.Replace(attribute.ValueRangeUnquoted.ToSpan(), "{command: " + generateResult.Item2 + "()}");

            //Trigger rename
            await TryGoToAndRenameAsync(context, documentId, dataContext, generateResult.Item2);
        }

        /// <summary>
        /// An empty or whitespace-only value counts as not a binding, so an empty attribute can
        /// still be offered a generated command.
        /// </summary>
        private bool IsBinding(string expression)
        {
            if (String.IsNullOrWhiteSpace(expression))
            {
                return false;
            }
            var tokenizer = new DothtmlTokenizer();
            return tokenizer.TokenizeBinding(expression, false);
        }

        private DesignTimePropertyDescriptor FindProperty(AttributeNode attribute, DesignTimeContentNode control)
        {
            // The property must match the attribute name exactly and allow bindings. The first
            // match wins, and missing metadata or a missing property list gives null.
            return control.Metadata?.AllProperties?.OfType<DesignTimePropertyDescriptor>()?.FirstOrDefault(p => p.Name == attribute.Name && p.AllowBinding);
        }

        private async Task<DesignTimeContentNode> FindControlAsync(ElementNode element, DothtmlFileContext context)
        {
            // Finds the design-time node at the element's start offset. It yields null when the
            // context has no design-time tree.
            return (context.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null)?.FindControl(element.Start);
        }

        private ITypeSymbol GetDataContextForControl(DothtmlFileContext context, DesignTimeContentNode control)
        {
            var dataContext = control.DataContextTypeStack.DataContextType;
            var typeSymbol = context.TypeFinder.EnsureDesignTime(dataContext).Symbol;
            return typeSymbol;
        }

        /// <summary>
        /// Locates the data context class in the updated document by its simple name, taking the
        /// first match. It then gets the new member through the semantic model, and Single throws
        /// if zero or several members share the name.
        /// </summary>
        private async Task TryGoToAndRenameAsync(DothtmlFileContext context, DocumentId documentId, ITypeSymbol dataContext, string methodName)
        {
            var document = context.RoslynWorkspace.CurrentSolution.GetDocument(documentId);
            var semanticModel = await document.GetSemanticModelAsync();
            var datContextSyntax = semanticModel.SyntaxTree.GetCompilationUnitRoot()
                .DescendantNodes().OfType<ClassDeclarationSyntax>().First(c => c.Identifier.ValueText == dataContext.Name);

            var newMethodSymbol = semanticModel.GetDeclaredSymbol(datContextSyntax).GetMembers(methodName).Single();

            // The inline rename starts only if navigation to the definition succeeds. It uses the
            // identifier span of the first method declared with that name.
            if (WorkspaceAdapter.TryGoToDefinition(newMethodSymbol, document.Project, CancellationToken.None))
            {
                var methodDeclarationSyntax = datContextSyntax.DescendantNodes().OfType<MethodDeclarationSyntax>().First(p => p.Identifier.ValueText == methodName);
                InlineRenameService.StartInlineSession(document, methodDeclarationSyntax.Identifier.Span, CancellationToken.None);
            }
        }

        private Tuple<CompilationUnitSyntax, string> GenerateMethod(DothtmlFileContext context, CompilationUnitSyntax getCompilationUnitRoot, ITypeSymbol dataContext, ITypeSymbol returnType, string baseName)
        {
            // The lambda captures the original, unmodified root, so each retry generates from the
            // same tree and a failed attempt leaves nothing behind.
            Func<string, CompilationUnitSyntax> generateMethod = s => CodeGenerator.AddMethod(context.RoslynWorkspace, getCompilationUnitRoot, dataContext, returnType, s, true, AccessKind.Public);
            
            return RetryGenerateMethod(baseName, baseName, generateMethod, 1, 10);
        }

        private async Task<ITypeSymbol> GetTypeSymbolAsync(DothtmlFileContext context, CommandType type)
        {
            var compilation = await context.RoslynProject.GetCompilationAsync();
            if (type == CommandType.TaskCommand)
            {
                // GetTypeByMetadataName returns null when the compilation cannot resolve Task. Any
                // other command type maps to void.
                return compilation.GetTypeByMetadataName(typeof(System.Threading.Tasks.Task).FullName);
            }

            return compilation.GetSpecialType(SpecialType.System_Void);
        }

        private void ReplaceSyntaxTree(DothtmlFileContext context, DocumentId documentId, CompilationUnitSyntax newRoot)
        {
            // Swaps the root into the document taken from the project and pushes the resulting
            // solution to the workspace.
            var document = context.RoslynProject.GetDocument(documentId);
            document = document.WithSyntaxRoot(newRoot);
            context.RoslynWorkspace.TryApplyChanges(document.Project.Solution);
        }

        /// <summary>
        /// Only a name clash is retried, and other exceptions pass straight through. Tracing it
        /// with a maximum of 10: the base name is tried with currentTry 1, then base1 with 2, and
        /// so on up to base10 with 11. When that fails, 11 exceeds 10 and the clash is rethrown, so
        /// there are 11 attempts in all.
        /// </summary>
        private Tuple<CompilationUnitSyntax, string> RetryGenerateMethod(string baseName, string currentName, Func<string, CompilationUnitSyntax> retryFunction, int currentTry, int maximumTries)
        {
            try
            {
                return new Tuple<CompilationUnitSyntax, string>(retryFunction(currentName), currentName);
            }
            catch (MemberWithSameIdentifierAlreadyExistsException)
            {
                if (currentTry <= maximumTries)
                {
                    return RetryGenerateMethod(baseName, $"{baseName}{currentTry}", retryFunction, ++currentTry,
                        maximumTries);
                }

                throw;
            }
        }
    }
}
