/*
 * Handles Go To Definition in a dothtml view. It reads the editor context at the cursor, then
 * tries directives before markup. For directives, a type directive's symbol is sent to the Roslyn
 * workspace, and a masterPage directive opens the referenced file. For markup, it tries binding
 * expression hosts (licensed only), then the control named by a tag, then the control property
 * named by an attribute or an inner-element tag. Symbols go to the workspace adapter together with
 * the file's Roslyn project. The first path that claims the position ends the search.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using System;
using System.IO;
using DotVVM.Framework;
using DotVVM.Framework.Compilation.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Framework.ViewModel;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorCommands.GotoDefinition
{
    [Export]
    public class DothtmlGotoDefinitionService
    {
        private IDothtmlCompletionContextProvider contextProvider;

        private IProjectSystemService projectSystemService;

        /// <summary>
        /// Every symbol-based path ends in this adapter's TryGoToDefinition.
        /// </summary>
        private IWorkspaceAdapter workspace;

        private Common.Licensing.ILicenseFacade licenseFacade;

        private SVsServiceProvider serviceProvider;

        [ImportingConstructor]
        public DothtmlGotoDefinitionService(IProjectSystemService projectSystemService, IDothtmlCompletionContextProvider contextProvider, Common.Licensing.ILicenseFacade licenseFacade, IWorkspaceAdapter workspace, SVsServiceProvider serviceProvider)
        {
            this.projectSystemService = projectSystemService;
            this.contextProvider = contextProvider;
            this.licenseFacade = licenseFacade;
            this.workspace = workspace;
            this.serviceProvider = serviceProvider;
        }

        public bool AttemptGoTo(ITextView textView)
        {
            var context = contextProvider.GetContext(textView);

            // Markup is consulted only when no directive handled the cursor position.
            return this.ProcessDirectives(context) || this.ProcessMarkup(context);

        }

        bool ProcessDirectives(DothtmlEditorContext context)
        {

            // Takes the first type directive whose directive node contains the cursor, or null if
            // there is none.
            var directive = (context as DothtmlFileContext).DesignTimeTree.ExpressionHosts
                                                   .OfType<DesignTimeTypeDirective>()
                                                   .Where(d => d.DirectiveNode.ContainsPosition(context.CursorPosition))
                                                   .FirstOrDefault();
            var symbol = directive?.ResultSymbol;
            // Here success depends on the workspace actually navigating; if it does not, the
            // masterPage check below still runs.
            if (symbol != null && this.workspace.TryGoToDefinition(symbol,
                    (context as DothtmlFileContext).RoslynProject, CancellationToken.None))
            {
                return true;
            }

            var currentDirective = context.GetCurrentDirective();
            // Matches the directive name case-insensitively; the "== true" makes a null name count
            // as no match.
            if (currentDirective != null && currentDirective.Name?.Equals("masterPage", StringComparison.OrdinalIgnoreCase) == true)
            {
                if (this.NavigateToMasterPage(currentDirective))
                {
                    return true;

                }
            }

            return false;
        }

        /// <summary>
        /// Tries expression hosts first, then the control or property under the cursor; returns
        /// false when neither applies.
        /// </summary>
        bool ProcessMarkup(DothtmlEditorContext context)
        {


            // Without a license, binding expressions are skipped and only control and property
            // navigation remain.
            if (this.licenseFacade.IsLicensed)
            {
                if (this.NavigateToExpressioHost(context))
                {
                    return true;
                }
            }

            var currentNode = context.CurrentNode;

            // Null when the design-time control at the cursor is not a content node; then nothing
            // in the markup is navigable.
            var controlMetadata = (context.GetCurrentDesignTimeControl() as DesignTimeContentNode)?.Metadata;


            // Navigation requires the cursor to be on a name node. The tag itself is tried before
            // treating the name as a property.
            if (controlMetadata != null &&
                ((currentNode is DothtmlNameNode) &&
                (this.NavigateToControl(controlMetadata, currentNode, context) || this.NavigateToControlProperty(controlMetadata, currentNode, context))))
            {
                return true;
            }

            return false;
        }


        bool NavigateToMasterPage(DothtmlDirectiveNode masterPageDirective)
        {

            // The directive value is joined to the project path with Path.Combine. For example,
            // "Views/Site.dotmaster" is appended to the project path, while a rooted value
            // replaces the project path entirely.
            var masterPagePath = Path.Combine(this.projectSystemService.GetCurrentProject().FullPath,
                masterPageDirective.Value);
            // A path that does not exist leaves the request unhandled, so markup processing gets
            // its turn.
            if (this.projectSystemService.FileExists(masterPagePath))
            {
                projectSystemService.ChangeActiveWindowTo(masterPagePath, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any expression host under the cursor claims the request, and the cursor node's symbol is
        /// passed to the workspace.
        /// </summary>
        private bool NavigateToExpressioHost(DothtmlEditorContext context)
        {
            var expressionHost = (context as DothtmlFileContext).DesignTimeTree
                                                    .GetExpressionHost(context.CursorPosition);
            if (expressionHost != null)
            {
                var cursorNode = expressionHost.GetCursorNode(context.CursorPosition);
                var symbol = cursorNode?.Symbol;
                this.workspace.TryGoToDefinition(symbol, (context as DothtmlFileContext).RoslynProject, CancellationToken.None);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Handles a name inside an attribute: the attribute is resolved to a property of the
        /// current control, and the property's Roslyn member is opened.
        /// </summary>
        bool NavigateToControlProperty(IControlResolverMetadata controlMetadata, DothtmlNode currentNode, DothtmlEditorContext context)
        {
            if (currentNode.ParentNode is DothtmlAttributeNode)
            {

                var attributeNode = currentNode.ParentNode as DothtmlAttributeNode;
                if (attributeNode != null)
                {
                    // The property is looked up by the attribute's full name rather than the bare
                    // name token.
                    var propertyDescriptor = (context as DothtmlFileContext).ControlResolver.FindProperty(controlMetadata, attributeNode.GetFullName());

                    if (propertyDescriptor != null)
                    {
                        // The design-time descriptor is the one that carries the Roslyn symbols
                        // used by DecideNavigationTarget.
                        var designTimePropertyDescriptor = (context as DothtmlFileContext).ControlResolver.EnsureDesignTime(propertyDescriptor);

                        var navigationTargetSmbol = this.DecideNavigationTarget(designTimePropertyDescriptor);
                        if (navigationTargetSmbol != null)
                        {
                            this.workspace.TryGoToDefinition(navigationTargetSmbol,
                                (context as DothtmlFileContext).RoslynProject, CancellationToken.None);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Handles a name that belongs to an element tag, either a prefixed control tag or an
        /// unprefixed inner-element property tag.
        /// </summary>
        bool NavigateToControl(IControlResolverMetadata controlMetadata, DothtmlNode currentNode, DothtmlEditorContext context)
        {
            if (currentNode.ParentNode is DothtmlElementNode)
            {
                ISymbol symbol = null;
                var elementNode = (currentNode.ParentNode).CastTo<DothtmlElementNode>();
                // this is a control
                if (elementNode.TagPrefixNode != null)
                {
                    // A prefixed tag navigates to the control's own class; the null-conditional
                    // yields no target when no design-time type is available.
                    symbol = (context as DothtmlFileContext).ControlResolver.EnsureDesignTime(controlMetadata.Type)?.Symbol;
                }
                else if (!controlMetadata.Type.IsEqualTo(new Framework.Compilation.ControlTree.Resolved.ResolvedTypeDescriptor(typeof(HtmlGenericControl))))
                {
                    // Plain HTML resolves to HtmlGenericControl and is excluded above. An
                    // unprefixed tag counts as a property only when its parent tag's name equals
                    // the control type's name (exact, case-sensitive). For example, "Columns"
                    // inside a "GridView" tag is looked up as a property of that control.
                    var containingElementNode = elementNode.ParentNode as DothtmlElementNode;
                    if (containingElementNode != null && controlMetadata.Type.Name == containingElementNode.TagName)
                    {
                        var propertyDescriptor = (context as DothtmlFileContext).ControlResolver.FindProperty(controlMetadata, elementNode.TagName);
                        if (propertyDescriptor != null)
                        {
                            symbol = this.DecideNavigationTarget((context as DothtmlFileContext).ControlResolver.EnsureDesignTime(propertyDescriptor));
                        }
                    }
                }


                // No symbol means the name node is left to the property check in ProcessMarkup.
                if (symbol != null)
                {
                    this.workspace.TryGoToDefinition(symbol, (context as DothtmlFileContext).RoslynProject, CancellationToken.None);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prefers the property symbol and falls back to the field symbol. Descriptors that are not
        /// DesignTimeControlAttributeDescriptor give null, which callers treat as no target.
        /// </summary>
        ISymbol DecideNavigationTarget(DesignTimePropertyDescriptorBase propertyDescriptor)
        {
            return ((propertyDescriptor as DesignTimeControlAttributeDescriptor)?.RoslynPropertySymbol
                                              ?? (propertyDescriptor as DesignTimeControlAttributeDescriptor)?.RoslynFieldSymbol);
        }
    }
}
