/*
 * Turns a literal attribute value on a DotVVM markup element into a new public property on the
 * element's data-context viewmodel class, and replaces the value with a value binding to that
 * property. CanApplyAsync decides whether the action is offered: the attribute must map to a
 * bindable, non-Command control property, must not already hold a binding, and the data context
 * must be declared in source. ExtractToPropertyAsync repeats the lookups and generates the
 * property through the Roslyn code generator, retrying with numbered names on collisions. It then
 * applies the new syntax tree to the workspace, rewrites the attribute text, and finally navigates
 * to the property and opens an inline rename.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Html.Tree.Utility;
using AccessKind = DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating.AccessKind;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.ExtractToProperty
{
    /// <summary>
    /// Exported through MEF so the suggestion provider can import it; it keeps no per-request
    /// state, and every call resolves the markup context again from the text buffer.
    /// </summary>
    [Export]
    public class ExtractToPropertyService
    {
        public IDothtmlCompletionContextProvider CompletionContextProvider { get; }
        public ICodeGenerator CodeGenerator { get; }
        public IWorkspaceAdapter WorkspaceAdapter { get; }
        public IInlineRenameServiceProxy RenameService { get; }

        [ImportingConstructor]
        public ExtractToPropertyService(IDothtmlCompletionContextProvider completionContextProvider,
            IWorkspaceAdapter workspaceAdapter,
            IInlineRenameServiceProxy renameService)
        {
            CompletionContextProvider = completionContextProvider;
            WorkspaceAdapter = workspaceAdapter;
            RenameService = renameService;
            // The code generator is created directly rather than imported, so every service
            // instance uses a RoslynCodeGenerator.
            CodeGenerator = new RoslynCodeGenerator();
        }

        /// <summary>
        /// Returns true only when every check below passes; the lookups up to the property are
        /// null-propagated, so a missing context, tree, control or property yields false.
        /// </summary>
        public async Task<bool> CanApplyAsync(ITextBuffer textBuffer, ElementNode element, AttributeNode attribute)
        {
            var context = await CompletionContextProvider.GetContextAsync(textBuffer);
            // Locates the design-time control whose node covers the element's start position in
            // the parsed markup tree.
            var designTimeControlNode = (context?.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null)?.FindControl(element.Start);

            // The attribute is matched to a control property by exact name, so an attribute with
            // no matching descriptor, or one whose property does not accept bindings, is rejected.
            var property = designTimeControlNode?.Metadata?.AllProperties?.OfType<DesignTimePropertyDescriptor>()
                .FirstOrDefault(p => p.Name == attribute.Name);

            if (property == null
                || !property.AllowBinding)
            {
                return false;
            }

            // A value that the tokenizer recognizes as a binding is left alone, since there is no
            // literal to extract.
            if (IsBinding(attribute.Value))
            {
                return false;
            }

            // The viewmodel needs at least one location in a source file; a type known only from
            // referenced assemblies has no document to receive the generated property.
            var dataContextLocation = GetDataContextForControl(context, designTimeControlNode)?.Locations
                .FirstOrDefault(l => l.Kind == LocationKind.SourceFile)?
                .SourceTree;

            if (dataContextLocation == null)
            {
                return false;
            }

            // Command-typed properties are excluded by comparing the simple metadata name of the
            // property's design-time type symbol.
            if (context?.TypeFinder.EnsureDesignTime(property?.PropertyType).Symbol.MetadataName == nameof(Framework.Binding.Expressions.Command))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The lookups are repeated here rather than passed in from CanApplyAsync; any failed
        /// lookup returns before anything is edited.
        /// </summary>
        public async Task ExtractToPropertyAsync(ITextBuffer textBuffer, ElementNode element, AttributeNode attribute)
        {
            var context = await CompletionContextProvider.GetContextAsync(textBuffer);
            var designTimeControlNode = (context?.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null)?.FindControl(element.Start);

            var property = designTimeControlNode?.Metadata?.AllProperties?.FirstOrDefault(p => p.Name == attribute.Name);
            var propertyTypeSymbol = context?.TypeFinder.EnsureDesignTime(property?.PropertyType)?.Symbol;

            if (propertyTypeSymbol == null)
            {
                return;
            }

            var dataContext = GetDataContextForControl(context, designTimeControlNode);
            if (dataContext == null)
            {
                return;
            }

            var dataContextLocation = dataContext.Locations
                .FirstOrDefault(l => l.Kind == LocationKind.SourceFile)?
                .SourceTree;

            if (dataContextLocation == null)
            {
                return;
            }

            // The target document is the one holding the first source-file declaration of the
            // viewmodel, so for a class split across files the property goes into that first file.
            var documentInfo = context.RoslynWorkspace.CurrentSolution.GetDocumentId(dataContextLocation);

            // An empty attribute value gives a property without a default; otherwise the text is
            // converted to a string, int or bool, and for any other type the conversion yields
            // null, so no default is written either.
            var initialValue = attribute.Value.Length > 0
                ? StringToProperObjectValue(propertyTypeSymbol, attribute.Value)
                : null;
            
            var generationFunction = GetGenerationFunction(context, dataContext, propertyTypeSymbol, dataContextLocation, initialValue);

            // The starting name joins the control type name and the property name, e.g. a TextBox
            // control's Text attribute gives TextBoxText; collisions are resolved by
            // GenerateProperty.
            var aproximatedPropertyName = designTimeControlNode.Metadata.Type.Name + property.Name;
            var generatedProperty = GenerateProperty(aproximatedPropertyName, generationFunction);

            // The C# change is applied before the markup is rewritten and before
            // TryGoToAndRenameAsync, which reads the workspace's current solution and must find
            // the new property there.
            ReplaceSyntaxTree(context, documentInfo, generatedProperty.Item1);

            // For a generated name TextBoxText this yields {value: TextBoxText}, written over the
            // unquoted value range so the surrounding quotes stay.
            var viewModelPropertyBinding = "{value: " + generatedProperty.Item2 + "}";
            textBuffer.Replace(attribute.ValueRangeUnquoted.ToSpan(), viewModelPropertyBinding);

            await TryGoToAndRenameAsync(context, documentInfo, dataContext, generatedProperty.Item2);
        }

        /// <summary>
        /// Re-reads the updated document and finds the viewmodel class by simple name and the
        /// property by name; Single requires exactly one member with that name. The inline rename
        /// on the identifier opens only if navigation to the definition succeeded.
        /// </summary>
        private async Task TryGoToAndRenameAsync(DothtmlFileContext context, DocumentId documentId, ITypeSymbol dataContext, string propertyName)
        {
            var document = context.RoslynWorkspace.CurrentSolution.GetDocument(documentId);
            var argumentSemanticModel = await document.GetSemanticModelAsync();

            var dataContextSyntaxNode = argumentSemanticModel.SyntaxTree.GetCompilationUnitRoot().DescendantNodes().OfType<ClassDeclarationSyntax>()
                .First(c => c.Identifier.ValueText == dataContext.Name);

            var declaredDataContext = argumentSemanticModel.GetDeclaredSymbol(dataContextSyntaxNode);
            var createdProperty = declaredDataContext.GetMembers(propertyName).Single();

            // Go to the property declaration
            if (WorkspaceAdapter.TryGoToDefinition(createdProperty, document.Project, CancellationToken.None))
            {
                // Initialize the inline rename
                var propertyDeclaration = dataContextSyntaxNode.DescendantNodes()
                    .OfType<PropertyDeclarationSyntax>()
                    .First(p => p.Identifier.ValueText == propertyName);
                RenameService.StartInlineSession(document, propertyDeclaration.Identifier.Span);
            }
        }

        /// <summary>
        /// Each returned closure starts from the original syntax tree's root, so a retry with a new
        /// name does not build on a previous attempt.
        /// </summary>
        private Func<string, CompilationUnitSyntax> GetGenerationFunction(
            DothtmlFileContext context, ITypeSymbol dataContext, ITypeSymbol propertyTypeSymbol,
            SyntaxTree syntaxTree, object initialValue)
        {
            if (initialValue != null)
            {
                return name => CodeGenerator.AddPropertyWithDefaultValue(context.RoslynWorkspace, syntaxTree.GetCompilationUnitRoot(), dataContext, propertyTypeSymbol, name, initialValue, true, AccessKind.Public, false);
            }

            return name => CodeGenerator.AddProperty(context.RoslynWorkspace, syntaxTree.GetCompilationUnitRoot(), dataContext, propertyTypeSymbol, name, true, AccessKind.Public, false, false);
        }

        /// <summary>
        /// Types are compared by simple metadata name only (String, Int32, Boolean), not by
        /// namespace. Convert.ToInt32 throws FormatException on text such as 12a and
        /// OverflowException beyond the int range, and Convert.ToBoolean accepts only True or False
        /// in any letter case.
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
                return Convert.ToInt32(value);
            }

            if (propertyType.MetadataName == typeof(bool).Name)
            {
                return Convert.ToBoolean(value);
            }

            return null;
        }

        /// <summary>
        /// Swaps the whole root of the viewmodel document and submits the resulting solution to the
        /// Roslyn workspace.
        /// </summary>
        private void ReplaceSyntaxTree(DothtmlFileContext context, DocumentId documentId, CompilationUnitSyntax newRoot)
        {
            var documentToChange = context.RoslynWorkspace.CurrentSolution.GetDocument(documentId);
            documentToChange = documentToChange.WithSyntaxRoot(newRoot);
            context.RoslynWorkspace.TryApplyChanges(documentToChange.Project.Solution);
        }

        /// <summary>
        /// Resolves the data-context type from the control's context stack into a Roslyn type
        /// symbol through the design-time type finder.
        /// </summary>
        private ITypeSymbol GetDataContextForControl(DothtmlFileContext context, DesignTimeContentNode control)
        {
            var designTimeDataContext = control.DataContextTypeStack.DataContextType;
            return context.TypeFinder.EnsureDesignTime(designTimeDataContext).Symbol;
        }

        private bool IsBinding(string expression)
        {
            var tokenizer = new DothtmlTokenizer();

            return tokenizer.TokenizeBinding(expression, false);
        }

        /// <summary>
        /// Allows ten attempts: the base name first, then base1 through base9.
        /// </summary>
        private Tuple<CompilationUnitSyntax, string> GenerateProperty(string baseName,
            Func<string, CompilationUnitSyntax> generationFunction)
        {
            return RetryGenerateProperty(baseName, baseName, generationFunction, 1, 10);
        }

        /// <summary>
        /// Each MemberWithSameIdentifierAlreadyExistsException moves to the next numeric suffix;
        /// e.g. if TextBoxText and TextBoxText1 exist, try 3 succeeds with TextBoxText2. When
        /// currentTry reaches maximumTry, the exception is rethrown to the caller.
        /// </summary>
        private Tuple<CompilationUnitSyntax, string> RetryGenerateProperty(string baseName, string currentName,
            Func<string, CompilationUnitSyntax> generationFunction, int currentTry, int maximumTry)
        {
            try
            {
                var result = generationFunction.Invoke(currentName);
                return new Tuple<CompilationUnitSyntax, string>(result, currentName);
            }
            catch (MemberWithSameIdentifierAlreadyExistsException)
            {
                if (currentTry >= maximumTry)
                {
                    throw;
                }

                return RetryGenerateProperty(baseName, baseName + currentTry, generationFunction, ++currentTry, maximumTry);
            }
        }
    }
}
