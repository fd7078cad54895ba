/*
 * Switches between a C# view model and the dothtml views that use it. ProccessCodeToMarkup reads
 * the type declarations of the active C# document through Roslyn and turns each into a candidate
 * viewModel directive. It then scans the cached syntax trees of all DotVVM project items for a
 * match, opening a single match directly or listing several in the tree presenter.
 * ProcessMarkupToCode goes the other way: it takes the first viewModel directive of the current
 * view and navigates to the resolved type's definition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.FindResults.Managed;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DirectiveResolver;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorCommands.SwitchTo
{
    [Export]
    public class DothtmlSwitchToService
    {
        private readonly IProcessedFilesCache processedFilesCache;
        private readonly IDotvvmTreeItemsPresenter dotvvmTreeItemsPresenter;
        private readonly IDothtmlCompletionContextProvider contextProvider;
        private readonly IProjectSystemService projectSystemService;
        private readonly IWorkspaceAdapter workspace;

        [ImportingConstructor]
        public DothtmlSwitchToService(
            IProcessedFilesCache processedFilesCache, 
            IDotvvmTreeItemsPresenter dotvvmTreeItemsPresenter, 
            IDothtmlCompletionContextProvider contextProvider, 
            IProjectSystemService projectSystemService, 
            IWorkspaceAdapter workspace)
        {
            this.processedFilesCache = processedFilesCache;
            this.dotvvmTreeItemsPresenter = dotvvmTreeItemsPresenter;
            this.contextProvider = contextProvider;
            this.projectSystemService = projectSystemService;
            this.workspace = workspace;
        }

        /// <summary>
        /// Returns true on every path, including when the document is not in the workspace or
        /// nothing matches.
        /// </summary>
        public bool ProccessCodeToMarkup()
        {
            string activeDocumentPath = projectSystemService.GetActiveDocument().FullName;
            // If several loaded projects hold a document with the same path, the first one is used.
            // The path comparison ignores case, matching how Windows file paths behave.
            var activeDocument = workspace.CurrentSolution.Projects.SelectMany(p => p.Documents)
                .FirstOrDefault(d => string.Equals(d.FilePath, activeDocumentPath, StringComparison.InvariantCultureIgnoreCase));
            if (activeDocument == null) return true;
            // .Result blocks the calling thread until Roslyn has built the semantic model, and
            // below, the syntax root.
            var semanticModel = activeDocument.GetSemanticModelAsync()?.Result;

            var root = activeDocument.GetSyntaxRootAsync()?.Result;
            // DescendantNodes includes nested types, so an outer class and its inner classes all
            // become candidates; each pairs the symbol's display string with the project's
            // assembly name.
            var possibleDirectiveValues =
                root.DescendantNodes()
                    .OfType<TypeDeclarationSyntax>()
                    .Select(tds => semanticModel.GetDeclaredSymbol(tds))
                    .Select(s => new ViewModelDirective(s.ToString(), activeDocument.Project.AssemblyName))
                    .ToList();

            var dotvvmProjectItems = projectSystemService.GetAllDotvvmProjectItems();
            // Each DotVVM item is looked up through the processed-files cache, so the work grows
            // with the number of views in the solution.
            var list = dotvvmProjectItems.Where(itemInfo => HasOneOfViewModelDirectives(itemInfo.FullPath, possibleDirectiveValues)).ToList();
            if (!list.Any()) return true;

            // A single match opens directly; two or more go to the tree presenter for the user to
            // choose.
            if (list.Count == 1)
            {
                projectSystemService.ChangeActiveWindowTo(list.Single().FullPath, null);
                return true;
            }

            dotvvmTreeItemsPresenter.DisplayResult(list.Select(item => new DotvvmFileTreeItem(item, projectSystemService)));
            return true;
        }

        public bool ProcessMarkupToCode(ITextView textView)
        {
            var context = contextProvider.GetContext(textView);

            // Only the first directive that is a DesignTimeViewModelDirective is used.
            var directive = context.DesignTimeTree.Root.Directives["viewModel"]
                 .OfType<DesignTimeViewModelDirective>()
                 .FirstOrDefault();

            // Returns false when the directive is absent or its type was not resolved to a Roslyn
            // symbol.
            if (directive?.ResolvedType?.Symbol == null) return false;
            return workspace.TryGoToDefinition(directive.ResolvedType.Symbol, context.RoslynProject, CancellationToken.None);
        }

        private bool HasOneOfViewModelDirectives(string fileFullPath, IEnumerable<ViewModelDirective> possibleDirectiveValues)
        {
            // Matching relies on ViewModelDirective equality; each directive of the file is
            // wrapped and searched for linearly in the candidate list.
            return processedFilesCache.GetSyntaxTree(fileFullPath).Directives.Any(dir => possibleDirectiveValues.Contains(new ViewModelDirective(dir)));
        }
    }
}
