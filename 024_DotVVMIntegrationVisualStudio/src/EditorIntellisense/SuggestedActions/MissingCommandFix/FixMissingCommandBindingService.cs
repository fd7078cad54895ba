/*
 * Offers a quick fix for a DotVVM command binding that calls a method the target class lacks, and
 * generates that method in C#. The service finds the binding and the control under the caret in
 * the design-time tree. It works out the target type from the binding's resolved identifiers, or
 * from the control's data context. It collects parameter names and types from the call's
 * arguments. CanApply gates the fix, GetClassName and GetMethodName feed the action's display
 * text, and PerformFix edits the Roslyn document and then refreshes completion and error tags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad;
using DotVVM.Integration.VisualStudio.ErrorTagging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.DataContext;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingCommandFix
{
    /// <summary>
    /// Exported under its own concrete type, so importers such as the suggestion provider ask for
    /// FixMissingCommandBindingService directly.
    /// </summary>
    [Export]
    public class FixMissingCommandBindingService
    {
        public IDothtmlCompletionContextProvider DothtmlCompletionContextProvider { get; }
        public IWorkspaceAdapter WorkspaceAdapter { get; }
        public ICodeGenerator CodeGenerator { get; }

        [ImportingConstructor]
        public FixMissingCommandBindingService(IDothtmlCompletionContextProvider dothtmlCompletionContextProvider,
            IWorkspaceAdapter workspaceAdapter)
        {
            DothtmlCompletionContextProvider = dothtmlCompletionContextProvider;
            WorkspaceAdapter = workspaceAdapter;
            // The code generator is constructed here, not supplied through the importing
            // constructor.
            CodeGenerator = new RoslynCodeGenerator();
        }
        
        /// <summary>
        /// Each check narrows the case. There must be a binding under the caret with a value, its
        /// type must be a command binding, and it must report errors. Its target type must be
        /// declared in source, so there is a file to add the method to. Every call argument must
        /// match a resolved identifier. The first failing step returns false.
        /// </summary>
        public bool CanApply(ITextView textView, ITextBuffer textBuffer, int caretPosition,
            ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            var dotHtmlFileContext = DothtmlCompletionContextProvider.GetContext(textBuffer);

            var designTimeTree = dotHtmlFileContext?.DesignTimeTree;
            var bindingAtPosition = GetBindingAtPosition(designTimeTree, caretPosition);

            if (bindingAtPosition?.Value == null)
            { 
                return false;
            }

            if (!typeof(ICommandBinding).IsAssignableFrom(bindingAtPosition.BindingType))
            {
                return false;
            }

            var errors = bindingAtPosition.Errors;
            if (errors == null || !errors.Any())
            {
                return false;
            }

            var controlAtPosition = GetControlAtPosition(designTimeTree, caretPosition);

            var dataContext = GetDataContextForCommand(dotHtmlFileContext, controlAtPosition, bindingAtPosition);
            if (dataContext == null || !dataContext.Locations.Any(l => l.IsInSource))
            {
                return false;
            }

            if (!CanResolveParameterTypes(bindingAtPosition))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each call argument, the text of its last token must equal the name of some resolved
        /// identifier's symbol; for Save(Customer.Id) that token is Id. A binding with no
        /// invocation gives false, while an invocation with no arguments passes.
        /// </summary>
        private bool CanResolveParameterTypes(DesignTimeBinding binding)
        {
            var commandInvocationExpression = GetCommandInvocationExpression(binding);

            if (commandInvocationExpression == null)
            {
                return false;
            }

            foreach (var argument in commandInvocationExpression.ArgumentList.Arguments)
            {
                if (!(binding.ResolvedIdentifiers.Any(i => i.Symbol?.Name == argument.Expression.GetLastToken().Text)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Repeats the lookups from CanApply, so the buffer's state at invocation time is what gets
        /// used. The returned Task completes only after the error-tag refresh queued at the end has
        /// run.
        /// </summary>
        public async Task PerformFix(ITextView textView, ITextBuffer textBuffer, int caretPosition,
            ElementNode element, AttributeNode attributesNode, CommandType commandType)
        {
            var context = DothtmlCompletionContextProvider.GetContext(textBuffer);
            var designTimeTree = context?.DesignTimeTree;
            var controlAtPosition = GetControlAtPosition(designTimeTree, caretPosition);
            var bindingAtPosition = GetBindingAtPosition(designTimeTree, caretPosition);

            ITypeSymbol dataContext = GetDataContextForCommand(context, controlAtPosition, bindingAtPosition);
            var commandName = GetCommandName(bindingAtPosition);
            
            if (string.IsNullOrEmpty(commandName))
            {
                return;
            }

            // If the type is declared in several source files, only the first in-source location
            // is edited.
            var syntaxTree = dataContext.Locations.First(l => l.IsInSource).SourceTree;
            var documentId = context.RoslynProject.Solution.GetDocumentId(syntaxTree);
            var returnType = await GetTypeSymbol(context, commandType);
            var arguments = ResolveArguments(bindingAtPosition);

            var newSyntaxTree = CodeGenerator.AddMethod(context.RoslynWorkspace, syntaxTree.GetCompilationUnitRoot(),
                dataContext, returnType, commandName, true, AccessKind.Public, false, arguments);
            
            // The new method reaches the C# file only through the workspace applying the edited
            // solution.
            ReplaceSyntaxTree(context, documentId, newSyntaxTree);

            // Signals the design-time tree, with this service as sender, that completion data
            // should be refreshed.
            context.DesignTimeTree.OnCompletionRefresh(this, EventArgs.Empty);

            //we need to execute this after everything is finished
            await Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => RefreshErrorTags(textBuffer)));
        }

        /// <summary>
        /// Takes the first identifier that did not resolve (a null symbol or an error type) as the
        /// missing method, and uses its syntax text as the name. For Customer.Save() with Save
        /// unresolved, the result is "Save". It returns null if every identifier resolved, which
        /// PerformFix treats as nothing to do.
        /// </summary>
        private string GetCommandName(DesignTimeBinding binding)
        {
            return binding.ResolvedIdentifiers.FirstOrDefault(b => b.Symbol == null || b.Symbol is IErrorTypeSymbol)
                ?.RoslynSyntaxNode.ToString();
        }

        /// <summary>
        /// The tagger is read from the buffer's property bag, where GetProperty throws if it is
        /// absent. That failure, and any failure inside RefreshTags, is ignored, so the idle
        /// callback never throws.
        /// </summary>
        private void RefreshErrorTags(ITextBuffer textBuffer)
        {
            try
            {
                var errorTagger =
                    textBuffer.Properties.GetProperty<DotvvmMarkupErrorTagger>(typeof(DotvvmMarkupErrorTagger));
                errorTagger.RefreshTags(null, true);
            }
            catch (Exception)
            {
              
            }
        }

        /// <summary>
        /// Looks the document up again in the project's current solution and swaps in the new root
        /// before the whole solution is applied to the workspace.
        /// </summary>
        private void ReplaceSyntaxTree(DothtmlFileContext context, DocumentId documentId, CompilationUnitSyntax newRoot)
        {
            var document = context.RoslynProject.Solution.GetDocument(documentId);
            document = document.WithSyntaxRoot(newRoot);
            context.RoslynWorkspace.TryApplyChanges(document.Project.Solution);
        }

        /// <summary>
        /// Maps each argument whose last token names a resolved property to that property's type.
        /// Arguments that match a non-property symbol, or match nothing, are skipped. An empty map
        /// is returned when the binding has no invocation.
        /// </summary>
        private Dictionary<string, ITypeSymbol> ResolveArguments(DesignTimeBinding binding)
        {
            var result = new Dictionary<string, ITypeSymbol>();
            var commandInvocationExpression = GetCommandInvocationExpression(binding);

            if (commandInvocationExpression == null)
            {
                return result;
            }

            foreach (var argument in commandInvocationExpression.ArgumentList.Arguments)
            {
                if (binding.ResolvedIdentifiers.FirstOrDefault(i =>
                        i.Symbol?.Name == argument.Expression.GetLastToken().Text)?.Symbol is IPropertySymbol symbol)
                {
                    // A repeated name gets a numeric suffix, so passing the same property twice, or
                    // two names that snake_case alike, yields one parameter each.
                    var name = symbol.Name.ToSnakeCase();
                    var uniqueName = name;
                    // The suffix starts at 2, so three uses of one property give the base key,
                    // then base plus 2, then base plus 3.
                    for (var n = 2; result.ContainsKey(uniqueName); n++)
                    {
                        uniqueName = name + n;
                    }
                    result.Add(uniqueName, symbol.Type);
                }
            }

            return result;
        }

        /// <summary>
        /// Climbs from the syntax node of the first resolved identifier, checking each node's
        /// parent, and returns the first parent that is an invocation. The climb stops at an
        /// equals-value clause or when the parents run out, and then yields null.
        /// </summary>
        private static InvocationExpressionSyntax GetCommandInvocationExpression(DesignTimeBinding binding)
        {
            InvocationExpressionSyntax result = null;
            var bindingSyntaxNode = binding.ResolvedIdentifiers.FirstOrDefault()?.RoslynSyntaxNode;

            while (result == null)
            {
                if (bindingSyntaxNode?.Parent is InvocationExpressionSyntax invocationSyntax)
                {
                    result = invocationSyntax;
                }

                if (bindingSyntaxNode is EqualsValueClauseSyntax || bindingSyntaxNode == null)
                {
                    break;
                }

                bindingSyntaxNode = bindingSyntaxNode?.Parent;
            }

            return result;
        }

        /// <summary>
        /// TaskCommand maps to the compilation's System.Threading.Tasks.Task symbol; every other
        /// command type maps to void.
        /// </summary>
        private async Task<ITypeSymbol> GetTypeSymbol(DothtmlFileContext context, CommandType type)
        {
            var compilation = await context.RoslynProject.GetCompilationAsync();
            if (type == CommandType.TaskCommand)
            {
                return compilation.GetTypeByMetadataName(typeof(Task).FullName);
            }

            return compilation.GetSpecialType(SpecialType.System_Void);
        }

        /// <summary>
        /// Walks the identifiers in order and keeps the type of the last property seen before the
        /// first unresolved or error symbol. For Customer.Save(), where Customer is a property of
        /// type CustomerViewModel and Save is missing, the result is CustomerViewModel. If no
        /// property comes first, as with a bare Save(), the control's data context type is resolved
        /// to its design-time Roslyn symbol instead.
        /// </summary>
        private ITypeSymbol GetDataContextForCommand(DothtmlFileContext context, DesignTimeContentNode control,
            DesignTimeBinding binding)
        {
            ITypeSymbol propertySymbol = null;
            foreach (var resolvedIdentifiers in binding.ResolvedIdentifiers)
            {
                if (resolvedIdentifiers.Symbol is IErrorTypeSymbol)
                {
                    break;
                }

                if (resolvedIdentifiers.Symbol == null)
                {
                    break;
                }

                if (resolvedIdentifiers.Symbol is IPropertySymbol ps)
                {
                    propertySymbol = ps.Type;
                }
            }

            if (propertySymbol != null)
            {
                return propertySymbol;
            }

            return context?.ControlResolver?.EnsureDesignTime(control?.DataContextTypeStack?.DataContextType)
                ?.Symbol;
        }

        private DesignTimeContentNode GetControlAtPosition(DesignTimeTree designTimeTree, int caretPosition)
        {
            return designTimeTree?.Root?.FindControl(caretPosition);
        }

        /// <summary>
        /// Returns the first binding whose markup node contains the caret, or null when there is no
        /// tree.
        /// </summary>
        private DesignTimeBinding GetBindingAtPosition(DesignTimeTree designTimeTree, int caretPosition)
        {
            if (designTimeTree == null)
            {
                return null;
            }
 
            var bindings = designTimeTree?.Bindings;
            return bindings?.FirstOrDefault(b => b.DothtmlNode.ContainsPosition(caretPosition));
        }

        /// <summary>
        /// Supplies the class name for the action's display text, using the same target-type rule
        /// as PerformFix.
        /// </summary>
        public string GetClassName(ITextBuffer textBuffer, int caretPosition)
        {
            var context = DothtmlCompletionContextProvider.GetContext(textBuffer);
            var designTimeTree = context?.DesignTimeTree;
            var controlAtPosition = GetControlAtPosition(designTimeTree, caretPosition);
            var bindingAtPosition = GetBindingAtPosition(designTimeTree, caretPosition);

            return GetDataContextForCommand(context, controlAtPosition, bindingAtPosition)?.Name;
        }

        /// <summary>
        /// Builds the signature shown in the light bulb from ITypeSymbol.Name values. A void
        /// command with one string property argument reads "Void Save(String key)", where key is
        /// the snake-cased parameter name from ResolveArguments. It blocks on GetTypeSymbol so that
        /// a plain string can be returned to a synchronous property.
        /// </summary>
        public string GetMethodName(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element,
            AttributeNode attributesNode, CommandType commandType)
        {
            var context = DothtmlCompletionContextProvider.GetContext(textBuffer);
            var designTimeTree = context?.DesignTimeTree;
            var bindingAtPosition = GetBindingAtPosition(designTimeTree, caretPosition);

            var returnType = GetTypeSymbol(context, commandType).GetAwaiter().GetResult();
            var commandName = bindingAtPosition.ResolvedIdentifiers
                .FirstOrDefault(b => b.Symbol == null || b.Symbol is IErrorTypeSymbol)?.RoslynSyntaxNode
                .ToString();
            var arguments = ResolveArguments(bindingAtPosition);

            return $"{returnType.Name} {commandName}({string.Join(", ", arguments.Select(pair => $"{pair.Value.Name} {pair.Key}"))})";
        }
    }

    /// <summary>
    /// Carries one command type plus the editor state kept by the base class; its display text and
    /// its invocation both delegate to the service.
    /// </summary>
    public class FixMissingCommandBindingSuggestedAction : BaseHtmlSuggestedAction
    {
        private readonly FixMissingCommandBindingService fixMissingCommandBindingService;
        public CommandType CommandType { get; }

        public FixMissingCommandBindingSuggestedAction(ITextView textView, ITextBuffer textBuffer,
            ElementNode element, AttributeNode attribute, int caretPosition, string displayName, Guid actionId,
            FixMissingCommandBindingService fixMissingCommandBindingService, CommandType commandType) : base(textView,
            textBuffer, element, attribute, caretPosition, displayName, actionId)
        {
            this.fixMissingCommandBindingService = fixMissingCommandBindingService;
            CommandType = commandType;
        }

        public override Microsoft.VisualStudio.Imaging.Interop.ImageMoniker IconMoniker =>
            Microsoft.VisualStudio.Imaging.KnownMonikers.Repair;

        /// <summary>
        /// Evaluated on every read, so each access re-resolves the binding in the service twice,
        /// once for the method name and once for the class name.
        /// </summary>
        public override string DisplayText => $"Create method {MethodName} in class {ClassName}";

        private string ClassName => fixMissingCommandBindingService.GetClassName(TextBuffer, CaretPosition);
        private string MethodName => fixMissingCommandBindingService.GetMethodName(TextView, TextBuffer, CaretPosition,
            Element, Attribute, CommandType);

        public override async Task InvokeAsync(System.Threading.CancellationToken cancellationToken)
        {
            await fixMissingCommandBindingService.PerformFix(TextView, TextBuffer, CaretPosition, Element, Attribute,
                CommandType);
        }
    }
}
