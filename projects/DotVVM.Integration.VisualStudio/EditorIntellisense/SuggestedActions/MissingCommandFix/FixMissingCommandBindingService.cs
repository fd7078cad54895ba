/*
 * Offers and performs a quick fix for a DotVVM command binding whose method does not exist yet. It
 * finds the binding and control at the caret in the design-time tree of a dothtml file and works
 * out which type the missing method belongs on. It then adds a public method with the chosen
 * return type and inferred parameters to that type's C# source through Roslyn. CanApplyAsync
 * decides whether the fix is offered, GetActionDescriptionAsync and GetMethodNameAsync build the
 * menu text, and PerformFixAsync writes the change. Each public method fetches the file context
 * again from the buffer, so no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingCommandFix
{
    /// <summary>
    /// Exported under its own concrete type, which is how the suggestion provider imports it.
    /// </summary>
    [Export]
    public class FixMissingCommandBindingService
    {
        public IDothtmlCompletionContextProvider DothtmlCompletionContextProvider { get; }
        public IWorkspaceAdapter WorkspaceAdapter { get; }
        public ICodeGenerator CodeGenerator { get; }

        [ImportingConstructor]
        public FixMissingCommandBindingService(IDothtmlCompletionContextProvider dothtmlCompletionContextProvider, IWorkspaceAdapter workspaceAdapter)
        {
            DothtmlCompletionContextProvider = dothtmlCompletionContextProvider;
            WorkspaceAdapter = workspaceAdapter;
            // The generator is created here rather than imported, so every instance uses the
            // Roslyn-based generator.
            CodeGenerator = new RoslynCodeGenerator();
        }

        /// <summary>
        /// Class and method names come from separate context lookups. The result reads like "Create
        /// method Task Save(String customer_name) in class T", and a class name that cannot be
        /// found renders as an empty string.
        /// </summary>
        public async Task<string> GetActionDescriptionAsync(ITextBuffer textBuffer, int caretPosition, CommandType commandType)
        {
            var className = await GetClassNameAsync(textBuffer, caretPosition);
            var methodName = await GetMethodNameAsync(textBuffer, caretPosition, commandType);

            return $"Create method {methodName} in class {className}";
        }

        /// <summary>
        /// The fix is offered only when every check passes. The caret must be in a binding with a
        /// value, the binding must be a command binding and must report errors, the target type
        /// must be declared in a source file, and every argument must match a resolved identifier.
        /// </summary>
        public async Task<bool> CanApplyAsync(ITextBuffer textBuffer, int caretPosition)
        {
            var context = await this.DothtmlCompletionContextProvider.GetContextAsync(textBuffer);
            var tree = context?.DesignTimeTree;
            var binding = await GetBindingAtPositionAsync(tree, caretPosition);
            if (binding?.Value == null)
            {
                return false;
            }

            if (!typeof(ICommandBinding).IsAssignableFrom(binding.BindingType))
            {
                return false;
            }

            var bindingErrors = binding.Errors;
            if (bindingErrors == null || !bindingErrors.Any())
            {
                return false;
            }

            var control = await GetControlAtPositionAsync(tree, caretPosition);
            // A type known only from referenced assemblies has no SourceFile location, so no
            // method could be written into it. A null data context also fails, because the
            // comparison with true is not met.
            if (GetDataContextForCommand(context, control, binding)?.Locations.Any(l => l.Kind == LocationKind.SourceFile) != true)
            {
                return false;
            }

            if (!CanResolveParameterTypes(binding))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only names are compared: an argument passes when its last token, e.g. Name in
        /// Customer.Name, equals the symbol name of some resolved identifier. A call with no
        /// arguments passes, and a binding with no enclosing invocation fails.
        /// </summary>
        private bool CanResolveParameterTypes(DesignTimeBinding binding)
        {
            var commandExpression = GetCommandInvocationExpression(binding);
            if (commandExpression == null)
            {
                return false;
            }

            foreach (var argument in commandExpression.ArgumentList.Arguments)
            {
                if (!binding.ResolvedIdentifiers
                    .Any(i => i.Symbol?.Name == argument.Expression.GetLastToken().Text))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Relies on the checks in CanApplyAsync for the same caret, since the First call below
        /// needs a source-file location of the data context type.
        /// </summary>
        public async Task PerformFixAsync(ITextBuffer textBuffer, int caretPosition, CommandType commandType)
        {
            var context = await this.DothtmlCompletionContextProvider.GetContextAsync(textBuffer);
            var tree = context?.DesignTimeTree;
            var control = await GetControlAtPositionAsync(tree, caretPosition);
            var binding = await GetBindingAtPositionAsync(tree, caretPosition);
            var dataContext = GetDataContextForCommand(context, control, binding);
            var commandName = GetCommandName(binding);
            if (string.IsNullOrEmpty(commandName))
            {
                return;
            }

            // The method goes into the first source location listed for the type, which for a
            // partial class is only one of its parts.
            var syntaxTree = dataContext.Locations.First(l => l.Kind == LocationKind.SourceFile).SourceTree;
            var documentId = context.RoslynProject.Solution.GetDocumentId(syntaxTree);
            var commandTypeSymbol = await GetTypeSymbolAsync(context, commandType);
            var arguments = ResolveArguments(binding);
            // AddMethod builds a new root for the file from the target type, return type, name and
            // parameter map; nothing changes until that root is applied below.
            var newRoot = CodeGenerator.AddMethod(context.RoslynWorkspace, syntaxTree.GetCompilationUnitRoot(), dataContext, commandTypeSymbol, commandName, true,
                AccessKind.Public, false, arguments);

            ReplaceSyntaxTree(context, documentId, newRoot);

            // The design-time tree's completion refresh is raised only after the new root has been
            // handed to the workspace.
            context.DesignTimeTree.OnCompletionRefresh(this, EventArgs.Empty);
        }

        private string GetCommandName(DesignTimeBinding binding)
        {
            // The method name is the first identifier the binding compiler could not resolve,
            // meaning its symbol is null or an error type. In Customer.Save(Name) with Save
            // unknown, that gives "Save"; when every identifier resolves, the result is null.
            return binding.ResolvedIdentifiers.FirstOrDefault(b => b.Symbol is null || b.Symbol is IErrorTypeSymbol)?.RoslynSyntaxNode.ToString();
        }

        /// <summary>
        /// Swaps the document's root in the current solution snapshot, then asks the workspace to
        /// apply the resulting solution.
        /// </summary>
        private void ReplaceSyntaxTree(DothtmlFileContext context, DocumentId documentId, CompilationUnitSyntax newRoot)
        {
            var document = context.RoslynProject.Solution.GetDocument(documentId);
            document = document.WithSyntaxRoot(newRoot);
            context.RoslynWorkspace.TryApplyChanges(document.Project.Solution);
        }

        /// <summary>
        /// Maps generated parameter names to types, e.g. property "CustomerName" of type string
        /// becomes "customer_name" -&gt; string (ToSnakeCase). Arguments that do not resolve to a
        /// property are left out, and a repeated name gets a numeric suffix.
        /// </summary>
        private Dictionary<string, ITypeSymbol> ResolveArguments(DesignTimeBinding binding)
        {
            var arguments = new Dictionary<string, ITypeSymbol>();

            var commandExpression = GetCommandInvocationExpression(binding);
            if (commandExpression == null)
            {
                return arguments;
            }

            foreach (var argument in commandExpression.ArgumentList.Arguments)
            {
                // An identifier belongs to this argument when its syntax span lies inside the
                // argument and its symbol name equals the argument's last token. Only property
                // symbols produce a parameter.
                if (binding.ResolvedIdentifiers
                        .FirstOrDefault(i => i.RoslynSyntaxNode != null && argument.Expression.Span.Contains(i.RoslynSyntaxNode.Span)
                            && i.Symbol?.Name == argument.Expression.GetLastToken().Text)?.Symbol is IPropertySymbol prop)
                {
                    var name = prop.Name.ToSnakeCase();
                    var uniqueName = name;
                    // Suffixes start at 2, so a second customer_name becomes customer_name2 and a
                    // third becomes customer_name3.
                    for (var n = 2; arguments.ContainsKey(uniqueName); n++)
                    {
                        uniqueName = name + n;
                    }

                    arguments.Add(uniqueName, prop.Type);
                }
            }

            return arguments;
        }

        /// <summary>
        /// Walks up from the first identifier's syntax node to the nearest enclosing invocation,
        /// e.g. Save(Name) for Save. The walk ends with null at the root or at an
        /// EqualsValueClauseSyntax. The parent test runs before the stop test, so an invocation
        /// directly above the stopping node is still returned.
        /// </summary>
        private static InvocationExpressionSyntax GetCommandInvocationExpression(DesignTimeBinding binding)
        {
            InvocationExpressionSyntax result = null;
            var node = binding.ResolvedIdentifiers.FirstOrDefault()?.RoslynSyntaxNode;

            while (result == null)
            {
                if (node?.Parent is InvocationExpressionSyntax expression)
                {
                    result = expression;
                }

                if (node is EqualsValueClauseSyntax || node == null)
                {
                    break;
                }

                node = node?.Parent;
            }

            return result;
        }

        /// <summary>
        /// TaskCommand maps to System.Threading.Tasks.Task looked up in the project's compilation;
        /// every other command type maps to void.
        /// </summary>
        private async Task<ITypeSymbol> GetTypeSymbolAsync(DothtmlFileContext context, CommandType type)
        {
            var compilation = await context.RoslynProject.GetCompilationAsync();

            if (type == CommandType.TaskCommand)
            {
                return compilation.GetTypeByMetadataName(typeof(Task).FullName);
            }
            else
            {
                return compilation.GetSpecialType(SpecialType.System_Void);
            }
        }

        /// <summary>
        /// Walks the identifiers left to right, taking the type of each resolved property and
        /// stopping at the first unresolved one. In Order.Customer.Save() with Save unknown, the
        /// target is the type of Customer. Resolved non-property symbols leave the result
        /// unchanged. When no property comes before the missing name, the control's data context
        /// type at the caret is used, mapped through the file's type finder.
        /// </summary>
        private ITypeSymbol GetDataContextForCommand(DothtmlFileContext context, DesignTimeContentNode control, DesignTimeBinding binding)
        {
            ITypeSymbol result = null;

            foreach (var node in binding.ResolvedIdentifiers)
            {
                if (node.Symbol is IErrorTypeSymbol)
                {
                    break;
                }
                else if (node.Symbol is null)
                {
                    break;
                }
                else if (node.Symbol is IPropertySymbol prop)
                {
                    result = prop.Type;
                }
            }

            return result ?? context?.TypeFinder?.EnsureDesignTime(control?.DataContextTypeStack?.DataContextType)?.Symbol;
        }

        private async Task<DesignTimeContentNode> GetControlAtPositionAsync(DesignTimeTree designTimeTree, int caretPosition)
        {
            if (designTimeTree == null)
            {
                return null;
            }

            // Null when there is no design-time tree or no root; otherwise FindControl picks the
            // control for the caret.
            return (await designTimeTree.GetRootAsync())?.FindControl(caretPosition);
        }

        private async Task<DesignTimeBinding> GetBindingAtPositionAsync(DesignTimeTree designTimeTree, int caretPosition)
        {
            if (designTimeTree == null)
            {
                return null;
            }

            // The first binding whose dothtml node contains the caret is used; null when none
            // does.
            return (await designTimeTree.GetBindingsAsync())?.FirstOrDefault(b => b.DothtmlNode.ContainsPosition(caretPosition));
        }

        /// <summary>
        /// Returns the simple name of the target type, or null when it cannot be determined.
        /// </summary>
        public async Task<string> GetClassNameAsync(ITextBuffer textBuffer, int caretPosition)
        {
            var context = await this.DothtmlCompletionContextProvider.GetContextAsync(textBuffer);
            var tree = context?.DesignTimeTree;
            var control = await GetControlAtPositionAsync(tree, caretPosition);
            var binding = await GetBindingAtPositionAsync(tree, caretPosition);
            var dataContext = GetDataContextForCommand(context, control, binding);

            return dataContext?.Name;
        }

        /// <summary>
        /// Builds a signature preview from Roslyn type names, e.g. "Task Save(String
        /// customer_name)" for a Task command, or "Void Save()" for a void command with no
        /// arguments.
        /// </summary>
        public async Task<string> GetMethodNameAsync(ITextBuffer textBuffer, int caretPosition, CommandType commandType)
        {
            var context = await this.DothtmlCompletionContextProvider.GetContextAsync(textBuffer);
            var tree = context?.DesignTimeTree;
            var binding = await GetBindingAtPositionAsync(tree, caretPosition);
            var returnType = await GetTypeSymbolAsync(context, commandType);
            var commandName = binding.ResolvedIdentifiers.FirstOrDefault(b => b.Symbol is null || b.Symbol is IErrorTypeSymbol)?.RoslynSyntaxNode.ToString();
            var arguments = ResolveArguments(binding);
            return $"{returnType.Name} {commandName}({string.Join(", ", arguments.Select(pair => $"{pair.Value.Name} {pair.Key}"))})";
        }
    }
}
