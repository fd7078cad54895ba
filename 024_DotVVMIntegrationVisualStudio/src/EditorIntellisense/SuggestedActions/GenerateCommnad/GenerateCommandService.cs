using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using DotVVM.Framework.Binding.Expressions;
using System.Linq;
using DotVVM.Integration.VisualStudio.EditorCommands;
using Microsoft.Web.Editor.Text;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using System.Threading;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad
{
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
            this.CodeGenerator = new RoslynCodeGenerator();
            this.CompletionContextProvider = completionContextProvider;
            this.InlineRenameService = inlineRenameService;
            this.WorkspaceAdapter = workspaceAdapter;
        }
        public bool CanApply(ITextView textView, Microsoft.VisualStudio.Text.ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            // Make sure we have analysis ready -> can look down the tree into the datacontext
            var context = CompletionContextProvider.GetContext(textBuffer);

            // Find the control our element is representing
            var control = FindControl(element, context);
            // Each check below returns false as soon as it fails, so the action is only offered
            // for a command property of a known control with a literal, non-binding value.
            if (control == null)
                return false;

            // Make sure the control has the property
            var property = FindProperty(attribute, control);
            if (property == null)
                return false;

            // Make sure we do not have binding here
            if (IsBinding(attribute.Value))
                return false;

            // Make sure the property is of command kind
            if (context?.ControlResolver.EnsureDesignTime(property.PropertyType)?.Symbol?.MetadataName != typeof(Command).Name)
                return false;

            // See if we have the data context for the control
            var dataContext = GetDataContextForControl(context, control);
            // The data context must be declared in source, because the method is written into that
            // file.
            var location = dataContext.Locations.FirstOrDefault(l => l.Kind == LocationKind.SourceFile);
            if (location?.SourceTree is null)
                return false;

            return true;
        }

        public async Task GenerateCommand(ITextBuffer textBuffer, ElementNode element, AttributeNode attribute, CommandType type)
        {
            // Make sure analysis are still up to date
            var context = CompletionContextProvider.GetContext(textBuffer);

            // Get the control type we are generation the method for -> most likely command itself
            var control = FindControl(element, context);
            if (control == null)
                return;

            // Get the property which must be of command type
            var property = FindProperty(attribute, control);
            if (property == null)
                return;

            // GetDataContext first symbol from Data context type/ Stack
            var dataContext = GetDataContextForControl(context, control);
            var location = dataContext.Locations.FirstOrDefault(l => l.Kind == LocationKind.SourceFile);
            var syntaxTree = location?.SourceTree;
            if (syntaxTree == null)
                return;

            // Get the documentId   -> so we can tryApply the changes.
            var documentId = context.RoslynWorkspace.CurrentSolution.GetDocumentId(syntaxTree);

            // TaskCommand produces a method returning Task; every other command type produces a
            // void method.
            var returnType = await GetTypeSymbol(context, type);

            // Generate some method on the datacontext which doesn't exists yet
            var baseName = $"{control.Metadata.Type.Name}{property.Name}";
            var compilationUnitSyntaxGeneratedMethod = GenerateMethod(context, syntaxTree.GetCompilationUnitRoot(), dataContext, returnType, baseName);

            // See if we manage to apply it
            ReplaceSyntaxTree(context, documentId, compilationUnitSyntaxGeneratedMethod.Item1);

            // Create the binding and insert it into markup
            textBuffer.Replace(attribute.ValueRangeUnquoted.ToSpan(), $"{{command: {compilationUnitSyntaxGeneratedMethod.Item2}()}}");

            //Go to the generated method and call rename for fast renaming the function
            await TryGoToAndRename(context, documentId, dataContext, compilationUnitSyntaxGeneratedMethod.Item2);
        }

        private bool IsBinding(string expression)
        {
            return new DothtmlTokenizer().TokenizeBinding(expression, false);
        }

        private DesignTimePropertyDescriptor FindProperty(AttributeNode attribute, DesignTimeContentNode control)
        {
            return control.Metadata?.AllProperties?.OfType<DesignTimePropertyDescriptor>().FirstOrDefault(p => p.Name == attribute.Name && p.AllowBinding);
        }
        private DesignTimeContentNode FindControl(ElementNode element, DothtmlFileContext context)
        {
            return context.DesignTimeTree?.Root?.FindControl(element.Start);
        }

        private ITypeSymbol GetDataContextForControl(DothtmlFileContext context, DesignTimeContentNode control)
        {
            var dataContextTypeStack = control.DataContextTypeStack.DataContextType;

            // Ensure that we have a design time type (could be e.g. anonymous), and get its symbol
            return context.ControlResolver.EnsureDesignTime(dataContextTypeStack).Symbol;
        }

        // Brings developer to the place where the method was generated, and start renaming session so the developer can immediately rename the method if she/he wants to.
        private async Task TryGoToAndRename(DothtmlFileContext context, DocumentId documentId, ITypeSymbol dataContext, string methodName)
        {
            // The document is reloaded from CurrentSolution because the applied change produced a
            // new solution snapshot.
            var document = context.RoslynWorkspace.CurrentSolution.GetDocument(documentId);
            var semanticModel = await document.GetSemanticModelAsync();

            // find again the datacontext, so we can get hold of the in the semantic tree! (because we saved the changes)
            var dataContextClassDeclaration = semanticModel.SyntaxTree.GetCompilationUnitRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().First(c => c.Identifier.ValueText == dataContext.Name);

            var dataContextSymbol = semanticModel.GetDeclaredSymbol(dataContextClassDeclaration).GetMembers(methodName).Single(); //we already ensure that brance contains this name

            // Focus on the method and start renaming
            if (WorkspaceAdapter.TryGoToDefinition(dataContextSymbol, document.Project, CancellationToken.None))
            {
                // The rename session starts only when navigation succeeded, so the editor already
                // shows the method being renamed.
                var methodSyntax = dataContextClassDeclaration.DescendantNodes().OfType<MethodDeclarationSyntax>().First(p => p.Identifier.ValueText == methodName);
                InlineRenameService.StartInlineSession(document, methodSyntax.Identifier.Span);
            }
        }

        // Generates the method with the given base e.g. returns name + 1 = new name if name already exists.
        private Tuple<CompilationUnitSyntax, string> GenerateMethod(DothtmlFileContext context, CompilationUnitSyntax getCompilationUnitRoot, ITypeSymbol dataContext, ITypeSymbol returnType, string baseName)
        {
            //create a function that retries the AddMethod method
            Func<string, CompilationUnitSyntax> function = (s) => CodeGenerator.AddMethod(context.RoslynWorkspace, getCompilationUnitRoot, dataContext, returnType, s, true, AccessKind.None, false, null);

            //call retry method
            return RetryGenerateMethod(baseName, baseName, function, currentTry: 1, maximumTries: 10);
        }

        // Retries generating the command implementation with a numbered name until the maximum number of tries is exceeded
        private Tuple<CompilationUnitSyntax, string> RetryGenerateMethod(string baseName, string currentName, Func<string, CompilationUnitSyntax> retryFunction, int currentTry, int maximumTries)
        {
            try
            {
                return new Tuple<CompilationUnitSyntax, string>(retryFunction(currentName), currentName);
            }
            catch (MemberWithSameIdentifierAlreadyExistsException)
            {
                // The first call uses the bare base name, then base1 through base10, which gives
                // eleven attempts before the exception is rethrown to the caller.
                if (currentTry <= maximumTries)
                {
                    // The name uses currentTry before it is incremented, so the sequence is base1,
                    // base2 and so on.
                    return RetryGenerateMethod(baseName, $"{baseName}{currentTry}", retryFunction, ++currentTry, maximumTries);
                }

                //there was to many tries happend
                throw;
            }
        }

        /// <summary>
        /// Both types are resolved from the project's compilation, so the symbols belong to the
        /// same compilation as the data context.
        /// </summary>
        private async Task<ITypeSymbol> GetTypeSymbol(DothtmlFileContext context, CommandType type)
        {
            var compilation = await context.RoslynProject.GetCompilationAsync();
            
            if (type == CommandType.TaskCommand)
                return compilation.GetTypeByMetadataName(typeof(Task).FullName);

            return compilation.GetSpecialType(SpecialType.System_Void);
        }

        private void ReplaceSyntaxTree(DothtmlFileContext context, DocumentId documentId, CompilationUnitSyntax newRoot)
        {
            var document = context.RoslynProject.GetDocument(documentId);
            document = document.WithSyntaxRoot(newRoot);
            context.RoslynWorkspace.TryApplyChanges(document.Project.Solution);
        }
    }

    public class GenerateCommandSuggestedAction : BaseHtmlSuggestedAction
    {
        public GenerateCommandService GenerateCommandService { get; }
        public CommandType CommandType { get; }

        public GenerateCommandSuggestedAction(ITextView textView, Microsoft.VisualStudio.Text.ITextBuffer textBuffer, ElementNode element, AttributeNode attribute, int caretPosition,
            string displayName, Guid actionId, GenerateCommandService generateCommandService, CommandType commandType) : base(textView, textBuffer, element, attribute, caretPosition, displayName, actionId)
        {
            this.GenerateCommandService = generateCommandService;
            this.CommandType = commandType;
        }

        public async override Task InvokeAsync(System.Threading.CancellationToken cancellationToken)
        {
            await this.GenerateCommandService.GenerateCommand(this.TextBuffer, this.Element, this.Attribute, this.CommandType);
        }

        public override ImageMoniker IconMoniker => KnownMonikers.GenerateMethod;
    }
}
