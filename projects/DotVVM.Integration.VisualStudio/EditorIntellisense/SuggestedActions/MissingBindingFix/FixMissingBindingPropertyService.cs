/*
 * Finds a binding in a dothtml document whose identifier under the caret does not resolve, and
 * generates a matching public property in the C# type the binding is evaluated against.
 * GetBindingErrorInfoAsync gathers the needed facts into a BindingErrorInfo. CanApplyAsync,
 * GetActionDescriptionAsync and PerformFixAsync each recompute it from the buffer, and nothing is
 * cached between calls. PerformFixAsync adds the property through the Roslyn code generator to the
 * host type's first source file and applies the changed solution to the workspace. It notifies the
 * design-time tree only when the workspace accepts that change.
 */
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Editing;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor;
using Microsoft.WebTools.Languages.Html.Editor.Text;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingBindingFix
{
    [Export]
    public class FixMissingBindingPropertyService
    {
        /// <summary>
        /// Holds the facts about one unresolved binding identifier; only GetBindingErrorInfoAsync
        /// fills it in.
        /// </summary>
        protected class BindingErrorInfo
        {
            public DesignTimeBinding Binding { get; internal set; }

            /// <summary>
            /// The binding node under the caret, whose symbol is null or an error type.
            /// </summary>
            public ResolvedExpressionNode ErrorIdentifier { get; internal set; }

            public string ErrorIdentifierName { get; internal set; }

            /// <summary>
            /// The type that receives the new property: the completion target at the caret, or else
            /// the type of the binding's default local parameter.
            /// </summary>
            public INamedTypeSymbol HostType { get; internal set; }

            public bool IsInSource { get; internal set; }

            /// <summary>
            /// True when the host type has any member with that name, whatever kind of member it
            /// is.
            /// </summary>
            public bool ExistsInHostType { get; internal set; }

            public Project ContainingProject { get; internal set; }

            public Workspace ContainingWorkspace { get; internal set; }

            /// <summary>
            /// The type for the generated property, computed by GetExpectedType.
            /// </summary>
            public ITypeSymbol ExpectedBindingType { get; internal set; }
        }
        [ImportingConstructor]
        public FixMissingBindingPropertyService(IDothtmlCompletionContextProvider completionContextProvider, IWorkspaceAdapter workspaceAdapter)
        {
            this.CompletionContextProvider = completionContextProvider;
            this.WorkspaceAdapter = workspaceAdapter;
        }

        public IDothtmlCompletionContextProvider CompletionContextProvider { get; }

        /// <summary>
        /// Created for each service instance rather than imported.
        /// </summary>
        public ICodeGenerator CodeGenerator { get; } = new RoslynCodeGenerator();

        public IWorkspaceAdapter WorkspaceAdapter { get; }

        /// <summary>
        /// Calls GetBindingErrorInfoAsync twice, once directly and once through
        /// GetPropertySignatureAsync. For a string property Name on class Demo.PageViewModel, the
        /// text is "Create property string Name in class Demo.PageViewModel".
        /// </summary>
        public async Task<string> GetActionDescriptionAsync(ITextBuffer textBuffer, int caretPosition, AttributeNode attribute)
        {
            var propertySignature = await GetPropertySignatureAsync(textBuffer, caretPosition, attribute);
            var errorInfo = await GetBindingErrorInfoAsync(textBuffer, caretPosition);
            var hostClassName = errorInfo?.HostType?.ToDisplayString();
            return $"Create property {propertySignature} in class {hostClassName}";
        }

        /// <summary>
        /// The checks run in this order, so a command binding is turned away before its error state
        /// is read. A fix is offered only for a non-command binding that has an error, whose host
        /// type is declared in source and has no member of that name.
        /// </summary>
        public async Task<bool> CanApplyAsync(ITextBuffer textBuffer, int caretPosition, AttributeNode attribute)
        {
            var bindingErrorInfo = await GetBindingErrorInfoAsync(textBuffer, caretPosition);

            if (bindingErrorInfo == null) return false;
            if (IsOnCommand(bindingErrorInfo)) return false;
            if (!bindingErrorInfo.Binding.HasError) return false;
            if (!bindingErrorInfo.IsInSource) return false;
            if (bindingErrorInfo.ExistsInHostType) return false;

            return true;
        }

        private static bool IsOnCommand(BindingErrorInfo errorInfo)
        {
            return typeof(ICommandBinding).IsAssignableFrom(errorInfo.Binding.BindingType);
        }

        /// <summary>
        /// Returns null at each step where no target for a fix exists: no binding with a value at
        /// the caret, an identifier that does resolve, an unknown or error context type, no
        /// identifier text, or a context that is not a named type.
        /// </summary>
        protected async Task<BindingErrorInfo> GetBindingErrorInfoAsync(ITextBuffer textBuffer, int caretPosition)
        {
            var context = await CompletionContextProvider.GetContextAsync(textBuffer);
            var dothtmlBinding = await (context?.DesignTimeTree).GetExpressionHostAsync(caretPosition);

            var binding = dothtmlBinding as DesignTimeBinding;
            if (binding?.Value == null)
            {
                return null;
            }

            var cursorNode = binding.GetCursorNode(caretPosition);

            var compilation = await context.RoslynProject.GetCompilationAsync();
            var contextNode = binding.GetCompletionTarget(compilation, caretPosition)?.Symbol ?? // get the context symbol under the caret
                              binding.DefaultBindingLocalParameter?.Type;                       // or fall back to datacontext (first node of the binding)

            if (!IsNullOrError(cursorNode?.Symbol)) return null;     // the error symbol under the caret must be dynamic
            if (IsNullOrError(contextNode)) return null;             // the binding context must be known

            var errorIdentifierName = cursorNode?.BindingParserNode?.ToDisplayString();
            if (errorIdentifierName == null) return null;            // the property name cannot be empty

            // A type symbol that is not an INamedTypeSymbol, such as an array type, stops here.
            // IsInSource below is true when at least one declaration is in source; types known
            // only from metadata are rejected later by CanApplyAsync.
            if (!(contextNode is INamedTypeSymbol hostType)) return null;        // we can't add the property to unknown types

            // info with special attention to whether the HostType is part of the source code or not
            return new BindingErrorInfo
            {
                Binding = binding,
                ExistsInHostType = hostType.MemberNames.Contains(errorIdentifierName),
                ErrorIdentifier = cursorNode,
                ErrorIdentifierName = errorIdentifierName,
                HostType = hostType,
                ExpectedBindingType = GetExpectedType(binding),
                IsInSource = hostType.Locations.Any(l => l.IsInSource),
                ContainingProject = context.RoslynProject,
                ContainingWorkspace = context.RoslynWorkspace
            };
        }

        private static bool IsNullOrError(ISymbol targetSymbol)
        {
            // Roslyn uses IErrorTypeSymbol for names it could not bind, so both cases mean the
            // symbol is unresolved.
            return targetSymbol == null || targetSymbol is IErrorTypeSymbol;
        }

        /// <summary>
        /// Relies on GetBindingErrorInfoAsync returning non-null, which CanApplyAsync checked
        /// before the action was offered; the state is read again here, so an edit made in between
        /// changes what is generated.
        /// </summary>
        public async Task PerformFixAsync(ITextBuffer textBuffer, AttributeNode attributesNode, int caretPosition)
        {
            var context = await CompletionContextProvider.GetContextAsync(textBuffer);

            var bindingErrorInfo = await GetBindingErrorInfoAsync(textBuffer, caretPosition);
            if (bindingErrorInfo.ExistsInHostType) return;

            var propertyType = GetExpectedType(bindingErrorInfo.Binding);

            // For a partial class spread over several files, the order of Locations decides which
            // file receives the property.
            var syntaxTree = bindingErrorInfo.HostType.Locations.First(l => l.Kind == LocationKind.SourceFile)?.SourceTree; // The property is added to the first loaded location
            var documentId = bindingErrorInfo.ContainingProject.Solution.GetDocumentId(syntaxTree);
            var sourceCompilationUnit = CodeGenerator
                    .AddProperty(bindingErrorInfo.ContainingWorkspace, 
                    syntaxTree.GetCompilationUnitRoot(), 
                    bindingErrorInfo.HostType, 
                    propertyType, 
                    bindingErrorInfo.ErrorIdentifierName, 
                    true,
                    AccessKind.Public);

            // The design-time tree is notified only when the workspace accepted the new solution.
            if (ReplaceSyntaxTree(bindingErrorInfo.ContainingWorkspace, bindingErrorInfo.ContainingProject, documentId, sourceCompilationUnit))
            {
                context.DesignTimeTree.OnCompletionRefresh(this, EventArgs.Empty);
            }
        }

        private async Task<string> GetPropertySignatureAsync(ITextBuffer textBuffer, int caretPosition, AttributeNode attributeNode)
        {
            var bindingInfo = await GetBindingErrorInfoAsync(textBuffer, caretPosition);
            // When no expected type is known, the null type concatenates as an empty string,
            // giving " Name".
            return bindingInfo.ExpectedBindingType?.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat) + " " + bindingInfo.ErrorIdentifierName;
        }

        /// <summary>
        /// ExpectedType wins whenever it is present, even if its Symbol is null. Only when
        /// ExpectedType itself is null is the type of the property set on the parent
        /// DesignTimePropertySetter used instead.
        /// </summary>
        private ITypeSymbol GetExpectedType(DesignTimeBinding binding)
        {
            var result = binding.ExpectedType?.Symbol;
            if (binding.ExpectedType == null)
            {
                var delegateType = binding.Parent.As<DesignTimePropertySetter>()?.Property?.PropertyType;
                result = delegateType?.Symbol;
            }
            return result;
        }

        private bool ReplaceSyntaxTree(Workspace workspace, Project project, DocumentId documentId, Microsoft.CodeAnalysis.CSharp.Syntax.CompilationUnitSyntax newRoot)
        {
            var document = project.Solution.GetDocument(documentId);
            document = document.WithSyntaxRoot(newRoot);
            // TryApplyChanges returns false when the workspace cannot take the solution, for
            // example because it has changed since the snapshot was taken.
            var result = workspace.TryApplyChanges(document.Project.Solution);
            return result;
        }
    }
}
