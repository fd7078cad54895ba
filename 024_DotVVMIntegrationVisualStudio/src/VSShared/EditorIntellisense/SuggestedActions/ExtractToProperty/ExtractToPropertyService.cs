/*
 * Checks for and carries out the editor action that moves a literal attribute value of a DotVVM
 * control into a new property on the control's data context class. CanApply walks the design-time
 * tree and Roslyn symbols to decide whether the action fits. ExtractToProperty repeats those
 * lookups and generates the C# property under a free name. It writes the property into the data
 * context's source file, rewrites the attribute to a value binding, then goes to the new property
 * and starts an inline rename. All steps share the completion context's Roslyn workspace, and each
 * reads its current solution afresh.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.Markup.ControlResolver;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.AstAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ProjectAnalysis;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.Infrastructure;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.VSShared.Suggestions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Utilities;
using Task = System.Threading.Tasks.Task;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.ExtractToProperty
{
    [Export]
    public class ExtractToPropertyService
    {
        public IDothtmlCompletionContextProvider CompletionContextProvider { get; }
        public ICodeGenerator CodeGenerator { get; }
        public IWorkspaceAdapter WorkspaceAdapter { get; }
        public IInlineRenameServiceProxy RenameService { get; }
        
        /// <summary>
        /// Three collaborators are imported through MEF, while the Roslyn code generator is created
        /// here.
        /// </summary>
        [ImportingConstructor]
        public ExtractToPropertyService(IDothtmlCompletionContextProvider completionContextProvider, IWorkspaceAdapter workspaceAdapter, IInlineRenameServiceProxy renameService)
        {
            CompletionContextProvider = completionContextProvider;
            WorkspaceAdapter = workspaceAdapter;
            RenameService = renameService;
            CodeGenerator = new RoslynCodeGenerator();
        }

        /// <summary>
        /// Returns false at the first miss: a control must sit at the element's start, the
        /// attribute must be a bindable design-time property, its value must not tokenize as a
        /// binding, the data context needs a source-file declaration, and the property type must
        /// not be Command.
        /// </summary>
        public bool CanApply(ITextBuffer textBuffer, ElementNode element, AttributeNode attribute)
        {
            var context = CompletionContextProvider.GetContext(textBuffer);
            var control = context?.DesignTimeTree?.Root?.FindControl(element.Start);
            if (control == null)
            {
                return false;
            }

            var designTimeDescriptor = control.Metadata?.AllProperties?.OfType<DesignTimePropertyDescriptor>().FirstOrDefault(p => p.Name == attribute.Name);            
            if (designTimeDescriptor == null || !designTimeDescriptor.AllowBinding)
            {
                return false;
            }

            if (IsBinding(attribute.Value))
            {
                return false;
            }
            
            // The new property is written into this syntax tree, so a data context known only from
            // metadata, with no source-file location, is rejected.
            if (GetDataContextForControl(context, control)?.Locations.FirstOrDefault(l => l.Kind == LocationKind.SourceFile)?.SourceTree == null)
            {
                return false;
            }

            // Only the metadata name is compared, so a type named Command in any namespace is
            // excluded.
            return context?.ControlResolver.EnsureDesignTime(designTimeDescriptor?.PropertyType).Symbol.MetadataName != typeof(Command).Name;
        }

        /// <summary>
        /// The order matters: the C# file changes first, then the attribute text, then navigation,
        /// which reads the updated solution to find the property just added.
        /// </summary>
        public async Task ExtractToProperty(ITextBuffer textBuffer, ElementNode element, AttributeNode attribute)
        {
            var context = CompletionContextProvider.GetContext(textBuffer);
            var control = context?.DesignTimeTree?.Root?.FindControl(element.Start);
            // Repeats CanApply's lookups but returns silently on any miss, and it searches all
            // properties rather than only design-time descriptors.
            var propertyType = context?.ControlResolver.EnsureDesignTime(control?.Metadata?.AllProperties?.FirstOrDefault(p => p.Name == attribute.Name)?.PropertyType).Symbol;
            if (propertyType == null)
            {
                return;
            }

            var dataContext = GetDataContextForControl(context, control);
            if (dataContext == null)
            {
                return;
            }

            var dataContextSyntaxTree = dataContext.Locations.FirstOrDefault(l => l.Kind == LocationKind.SourceFile)?.SourceTree;
            if (dataContextSyntaxTree == null)
            {
                return;
            }

            // The id is taken before the edit, so the changed document can be found again in later
            // solutions.
            var dataContextDocumentId = context.RoslynWorkspace.CurrentSolution.GetDocumentId(dataContextSyntaxTree);
            
            // An empty value gives no default. Otherwise the text is converted, and only for
            // string, int and bool types.
            var initialValue = attribute.Value.Length > 0 ? StringToProperObjectValue(propertyType, attribute.Value) : null;

            var generationFunction = GetGenerationFunction(context, dataContext, propertyType, dataContextSyntaxTree, initialValue);

            // For a control type named TextBox and the attribute Text, the base name is
            // TextBoxText.
            var propertyBaseName = $"{control.Metadata.Type.Name}{attribute.Name}";

            var result = GenerateProperty(propertyBaseName, generationFunction);
            ReplaceSyntaxTree(context, dataContextDocumentId, result.Item1);

            // Doubled braces emit literal ones, so a value Hello becomes {value: TextBoxText};
            // only the text between the quotes is replaced.
            textBuffer.Replace(attribute.ValueRangeUnquoted.ToSpan(), $"{{value: {result.Item2}}}");
            await TryGoToAndRename(context, dataContextDocumentId, dataContext, result.Item2);
        }

        private async Task TryGoToAndRename(DothtmlFileContext context, DocumentId documentId, ITypeSymbol dataContext, string propertyName)
        {
            var document = context.RoslynWorkspace.CurrentSolution.GetDocument(documentId);
            var semanticModel = await document.GetSemanticModelAsync();
            // Matches the class by simple name only, and First throws if the file has no class
            // with the data context's name.
            var classDeclaration = semanticModel.SyntaxTree.GetCompilationUnitRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().First(c => c.Identifier.ValueText == dataContext.Name);
            var dataContextSymbol = semanticModel.GetDeclaredSymbol(classDeclaration);
            // Single throws unless exactly one member carries the generated name.
            var symbol= dataContextSymbol.GetMembers(propertyName).Single();

            // The rename session starts only when navigation succeeds, and it covers just the span
            // of the property's identifier.
            if (WorkspaceAdapter.TryGoToDefinition(symbol, document.Project, CancellationToken.None))
            {
                var propertyDeclaration = 
                    classDeclaration
                    .DescendantNodes().OfType<PropertyDeclarationSyntax>().First(p => p.Identifier.ValueText == propertyName);

                RenameService.StartInlineSession(document, propertyDeclaration.Identifier.Span, CancellationToken.None);
            }
        }

        /// <summary>
        /// Returns a function of the name so the retry loop can try several names. Each call starts
        /// from the root of the unchanged syntax tree, so a rejected name leaves no partial edit
        /// behind.
        /// </summary>
        private Func<string, CompilationUnitSyntax> GetGenerationFunction(DothtmlFileContext context, 
            ITypeSymbol dataContext,
            ITypeSymbol propertyTypeSymbol, 
            SyntaxTree syntaxTree, 
            object initialValue)
        {

            return initialValue == null ? 
                new Func<string, CompilationUnitSyntax>(name => CodeGenerator.AddProperty(context.RoslynWorkspace, syntaxTree.GetCompilationUnitRoot(), dataContext, propertyTypeSymbol, name,

                    true,
                    AccessKind.Get)) :
                new Func<string, CompilationUnitSyntax>(name => CodeGenerator.AddPropertyWithDefaultValue(context.RoslynWorkspace, syntaxTree.GetCompilationUnitRoot(), dataContext, propertyTypeSymbol, name, initialValue,
                    true,
                    AccessKind.Get));
        }

        /// <summary>
        /// Nullable wrappers are removed first, so int? is treated as int. Any type other than
        /// string, int or bool gives null and therefore no default value.
        /// </summary>
        private object StringToProperObjectValue(ITypeSymbol propertyType, string value)
        {
            propertyType = propertyType.UnwrapNullable();

            if (propertyType.MetadataName == typeof(string).Name)
            {
                return value;
            }

            if (propertyType.MetadataName == typeof(int).Name)
            {
                // Convert.ToInt32 throws FormatException for text such as abc and
                // OverflowException outside the int range. Either exception leaves
                // ExtractToProperty before any file is changed.
                return Convert.ToInt32(value);
            }

            if (propertyType.MetadataName == typeof(bool).Name)
            {
                // Convert.ToBoolean accepts only true or false in any letter case; other text
                // throws FormatException.
                return Convert.ToBoolean(value);
            }

            return null;
        }
        
        private void ReplaceSyntaxTree(DothtmlFileContext context, DocumentId documentId, CompilationUnitSyntax newRoot)
        {
            var document = context.RoslynWorkspace.CurrentSolution.GetDocument(documentId);
            document = document.WithSyntaxRoot(newRoot);
            context.RoslynWorkspace.TryApplyChanges(document.Project.Solution);
        }
        
        /// <summary>
        /// Resolves the data context type recorded on the control's type stack to its design-time
        /// Roslyn symbol.
        /// </summary>
        private ITypeSymbol GetDataContextForControl(DothtmlFileContext context, DesignTimeContentNode control)
        {
            var dataContext = control.DataContextTypeStack.DataContextType;
            return context.ControlResolver.EnsureDesignTime(dataContext).Symbol;
        }

        private bool IsBinding(string expression)
        {
            var tokenizer = new DothtmlTokenizer();
            return tokenizer.TokenizeBinding(expression);
        }

        private Tuple<CompilationUnitSyntax, string> GenerateProperty(string baseName, Func<string, CompilationUnitSyntax> generationFunction)
        {
            return RetryGenerateProperty(baseName, baseName, generationFunction, 1, 10);
        }

        /// <summary>
        /// For the base name TextBoxText, the names tried are TextBoxText, then TextBoxText1 up to
        /// TextBoxText9. A clash on the tenth attempt rethrows
        /// MemberWithSameIdentifierAlreadyExistsException.
        /// </summary>
        private Tuple<CompilationUnitSyntax, string> RetryGenerateProperty(string baseName, string currentName, Func<string, CompilationUnitSyntax> generationFunction, int currentTry, int maximumTry)
        {
            try
            {
                var root = generationFunction(currentName);
                return new Tuple<CompilationUnitSyntax, string>(root, currentName);
            }
            catch (MemberWithSameIdentifierAlreadyExistsException)
            {
                if (currentTry >= maximumTry)
                {
                    throw;
                }

                // The suffix is the number of the failed attempt and is appended to the base name
                // rather than the current name, so suffixes never pile up.
                return RetryGenerateProperty(baseName, baseName + currentTry, generationFunction, ++currentTry, maximumTry);
            }
        }
        
    }
}
