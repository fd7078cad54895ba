/*
 * Adds Go To Definition for DotVVM markup. The provider attaches a single command handler to each
 * interactive dothtml view and exposes the MEF-created service to it. The service first requires a
 * license, then gets an editor context for the view and tries its strategies in a fixed order:
 * type directives, the masterPage directive, binding expression hosts, then control elements and
 * attributes. The first strategy that reports success stops the chain. Results are either a Roslyn
 * symbol opened through the workspace or a markup file opened as the active window.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace DotVVM.Integration.VisualStudio.EditorCommands.GotoDefinition
{
    [Export(typeof(IVsTextViewCreationListener))]
    [Name("Dotvvm GotoDefinition Handler Register")]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    public class  DothtmlGotoDefinitionHandlerProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        public DothtmlGotoDefinitionService Service { get; }

        [ImportingConstructor]
        public DothtmlGotoDefinitionHandlerProvider(DothtmlGotoDefinitionService service)
        {
            Service = service;
        }

        /// <summary>
        /// GetOrCreateSingletonProperty keeps one handler per view, even if the creation callback
        /// runs more than once.
        /// </summary>
        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            textView.Properties.GetOrCreateSingletonProperty(() => new DothtmlGotoDefinitionCommandHandler(textViewAdapter, textView, this));
        }
    }

    [Export]
    public class DothtmlGotoDefinitionService
    {
        private readonly IDothtmlCompletionContextProvider contextProvider;
        private readonly IProjectSystemService projectSystemService;
        private readonly IWorkspaceAdapter workspace;
        private readonly DotVVM.Integration.VisualStudio.Common.Licensing.ILicenseFacade licenseFacade;

        [ImportingConstructor]
        public DothtmlGotoDefinitionService(IProjectSystemService projectSystemService, IDothtmlCompletionContextProvider contextProvider, DotVVM.Integration.VisualStudio.Common.Licensing.ILicenseFacade licenseFacade, IWorkspaceAdapter workspace)
        {
            this.projectSystemService = projectSystemService;
            this.contextProvider = contextProvider;
            this.licenseFacade = licenseFacade;
            this.workspace = workspace;
        }

        /// <summary>
        /// Unlicensed use returns false before any context is built, so no navigation happens.
        /// </summary>
        public async Task<bool> AttemptGoToAsync(ITextView textView)
        {
            if (!licenseFacade.IsLicensed)
            {
                return false;
            }

            var editorContext = await contextProvider.GetContextAsync(textView);
            var successfullyNavigated = await NavigateOnExpressionDirectiveAsync(editorContext);
            // Each || short-circuits, so a later strategy's await runs only if every earlier one
            // returned false; changing the order changes which target wins where strategies
            // overlap.
            successfullyNavigated = successfullyNavigated || await NavigateOnMasterPageDirectiveAsync(editorContext);
            successfullyNavigated = successfullyNavigated || await NavigateToExpressionHostAsync(editorContext);
            successfullyNavigated = successfullyNavigated || await ProcessMarkupAsync(editorContext);
            return successfullyNavigated;
        }

        private async Task<bool> NavigateOnMasterPageDirectiveAsync(DothtmlEditorContext context)
        {
            var directive = context.GetCurrentDirective();
            // The `!= true` comparison also returns false when there is no directive or it has no
            // name. The name match ignores case.
            if (directive?.Name?.Equals("masterPage", StringComparison.OrdinalIgnoreCase) != true)
            {
                return false;
            }

            return await NavigateToMarkupFileAsync(directive.Value);
        }

        private async Task<bool> NavigateOnExpressionDirectiveAsync(DothtmlEditorContext context)
        {
            // Only type directives whose node contains the cursor count; the first match supplies
            // the Roslyn symbol.
            var symbol = (await context.DesignTimeTree.GetExpressionsHostsAsync())
                .OfType<DesignTimeTypeDirective>()
                .FirstOrDefault(d => d.DirectiveNode.ContainsPosition(context.CursorPosition))?
                .ResultSymbol;

            if (symbol != null)
            {
                return workspace.TryGoToDefinition(symbol, context.RoslynProject, CancellationToken.None);
            }
            return false;
        }

        private async Task<bool> ProcessMarkupAsync(DothtmlEditorContext context)
        {
            var currentNode = context.CurrentNode;
            var designTimeControl = await context.GetCurrentDesignTimeControlAsync();
            var controlMetadata = designTimeControl?.Metadata;
            // Only name nodes, meaning tag or attribute names, inside a resolved control are
            // handled; values and text fall through to false.
            if (controlMetadata == null || !(currentNode is DothtmlNameNode))
            {
                return false;
            }

            // Element navigation is tried before attribute navigation.
            return await NavigateOnHtmlElementAsync(controlMetadata, currentNode, context) || NavigateOnHtmlAttribute(controlMetadata, currentNode, context);
        }

        private async Task<bool> NavigateToMarkupFileAsync(string fileVirtualPath)
        {
            // A missing project is an error rather than a false result, so the exception escapes
            // the whole AttemptGoToAsync chain.
            var projectInfo = await projectSystemService.GetCurrentProject();
            if (projectInfo.IsEmpty())
            {
                throw new Exception("Could not navigate to a markup file. It is possibly because your file is outside of a project.");
            }

            // The virtual path is taken relative to the project directory; if that file does not
            // exist, the method returns false and no window changes.
            var filePath = Path.Combine(projectInfo.ProjectDirectory, fileVirtualPath);
            if (!projectSystemService.FileExists(filePath))
            {
                return false;
            }

            await projectSystemService.ChangeActiveWindowToAsync(filePath);
            return true;
        }

        private async Task<bool> NavigateToExpressionHostAsync(DothtmlEditorContext context)
        {
            // Once an expression host covers the cursor, the request counts as handled, even if
            // the cursor token has no symbol or the workspace cannot open it.
            var expressionHost = await context.DesignTimeTree.GetExpressionHostAsync(context.CursorPosition);
            if (expressionHost != null)
            {
                var token = expressionHost.GetCursorNode(context.CursorPosition);
                workspace.TryGoToDefinition(token?.Symbol, context.RoslynProject, CancellationToken.None);
                return true;
            }

            return false;
        }

        private bool NavigateOnHtmlAttribute(IControlResolverMetadata controlMetadata, DothtmlNode currentNode, DothtmlEditorContext context)
        {
            if (currentNode.ParentNode is DothtmlAttributeNode astNode)
            {
                // Only attributes of the current control are resolved, by their full name; a
                // property found this way returns true once a property or field symbol exists.
                var declarationSyntax = context.ControlResolver.FindProperty(controlMetadata, astNode.GetFullName(), MappingMode.Both);
                if (declarationSyntax == null) return false;
                var desTimePropertyDescriptor = context.ControlResolver.EnsureDesignTime(declarationSyntax);
                var navigationTarget = DecideNavigationTarget(desTimePropertyDescriptor);
                if (navigationTarget != null)
                {
                    workspace.TryGoToDefinition(navigationTarget, context.RoslynProject, CancellationToken.None);
                    return true;
                }
            }
            return false;
        }

        private async Task<bool> NavigateOnHtmlElementAsync(IControlResolverMetadata controlMetadata, DothtmlNode currentNode, DothtmlEditorContext context)
        {
            var elementNode = currentNode.ParentNode.As<DothtmlElementNode>();
            if (elementNode == null)
            {
                return false;
            }

            ISymbol navigationTargetSymbol = null;

            // Prefixed tags such as dot:GridView name a control, so navigation targets the control
            // type.
            if (HasPrefix(elementNode))
            {
                var controlTypeSymbol = GetControlTypeSymbol(controlMetadata, context);
                var designTimeType = new DesignTimeTypeDescriptor(controlTypeSymbol);
                // For markup controls, the registered control whose prefix and tag name match
                // exactly, with case sensitivity, supplies Src; when Src is set, the markup file
                // opens instead of the class. A blank Src falls back to the type symbol.
                if (designTimeType.IsAssignableTo(typeof(DotvvmMarkupControl)))
                {
                    var controlConfiguration = context.Configuration.Markup.Controls.FirstOrDefault(c =>
                        string.Equals(c.TagPrefix, elementNode.TagPrefix) &&
                        string.Equals(c.TagName, elementNode.TagName));

                    if (!string.IsNullOrWhiteSpace(controlConfiguration?.Src))
                    {
                        return await NavigateToMarkupFileAsync(controlConfiguration.Src);
                    }
                }

                navigationTargetSymbol = controlTypeSymbol;
            }
            else if (!IsGenericHtmlControl(controlMetadata))
            {
                // An unprefixed, non-generic element is treated as a property element. In
                // <dot:GridView><Columns>, Columns is looked up as a property only because the
                // parent tag name GridView equals the control type's name.
                var declarationSymbol = context.ControlResolver.FindProperty(controlMetadata, elementNode.TagName, MappingMode.Both);
                var parentNode = elementNode.ParentNode as DothtmlElementNode;
                if (parentNode != null &&
                    controlMetadata.Type.Name == parentNode.TagName &&
                    declarationSymbol != null)
                {
                    var designTimePropertyDescriptor = context.ControlResolver.EnsureDesignTime(declarationSymbol);
                    navigationTargetSymbol = DecideNavigationTarget(designTimePropertyDescriptor);
                }
            }

            if (navigationTargetSymbol != null)
            {
                workspace.TryGoToDefinition(navigationTargetSymbol, context.RoslynProject, CancellationToken.None);
                return true;
            }

            return false;
        }

        private static ITypeSymbol GetControlTypeSymbol(IControlResolverMetadata controlMetadata, DothtmlEditorContext context)
        {
            return context.TypeFinder.EnsureDesignTime(controlMetadata.Type)?.Symbol;
        }

        private static bool HasPrefix(DothtmlElementNode elementNode)
        {
            return elementNode.TagPrefixNode != null;
        }

        private static bool IsGenericHtmlControl(IControlResolverMetadata controlMetadata)
        {
            // Plain HTML elements resolve to HtmlGenericControl and have no DotVVM property to
            // navigate to.
            return controlMetadata.Type.IsEqualTo(new ResolvedTypeDescriptor(typeof(HtmlGenericControl)));
        }

        /// <summary>
        /// Only control attribute descriptors yield a target: the property symbol when there is
        /// one, otherwise the field symbol; any other descriptor gives null.
        /// </summary>
        private ISymbol DecideNavigationTarget(DesignTimePropertyDescriptorBase propertyDescriptor)
        {
            ISymbol symbol = (propertyDescriptor as DesignTimeControlAttributeDescriptor)?.RoslynPropertySymbol;
            return symbol ?? (propertyDescriptor as DesignTimeControlAttributeDescriptor)?.RoslynFieldSymbol;
        }
    }
}
