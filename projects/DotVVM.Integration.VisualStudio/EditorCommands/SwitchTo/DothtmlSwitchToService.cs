/*
 * Finds the counterpart of the active file in both directions. ProccessCodeToMarkupAsync matches
 * the active document to a Roslyn document and turns each type it declares into a candidate
 * viewModel directive. It then keeps the DotVVM project items whose cached syntax tree carries one
 * of those directives: a single match is opened, while several are shown in a results tree.
 * ProcessMarkupToCodeAsync reads the design-time tree of a dothtml view and goes to the type named
 * by its baseType directive, or by its viewModel directive if baseType gives no symbol.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.FindResults.Managed;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DirectiveResolver;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Document = Microsoft.CodeAnalysis.Document;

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
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public DothtmlSwitchToService(IProcessedFilesCache processedFilesCache, 
                                               IDotvvmTreeItemsPresenter dotvvmTreeItemsPresenter, 
                                               IDothtmlCompletionContextProvider contextProvider,
                                               IProjectSystemService projectSystemService,
                                               IWorkspaceAdapter workspace,
                                               IThreadingService threadingService)
        {
            this.processedFilesCache = processedFilesCache;
            this.dotvvmTreeItemsPresenter = dotvvmTreeItemsPresenter;
            this.contextProvider = contextProvider;
            this.projectSystemService = projectSystemService;
            this.workspace = workspace;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Builds a comparison key from a path: absolute, with no trailing separator, forward
        /// slashes and upper case. For example C:\Web\Views\Home.cs becomes C:/WEB/VIEWS/HOME.CS.
        /// The Uri constructor needs an absolute path.
        /// </summary>
        private string NormalizePath(string path)
        {
            return (Path.GetFullPath(new Uri(path).LocalPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .Replace('\\', '/')).ToUpperInvariant();
        }
        /// <summary>
        /// Returns true on every path, including when there is no active document, no matching
        /// Roslyn document or no matching view, so the command always counts as handled.
        /// </summary>
        public async Task<bool> ProccessCodeToMarkupAsync()
        {
            var activeDocumentPath = projectSystemService.GetActiveDocument()?.FullName;
            if (activeDocumentPath == null)
                return true;
            var activeDocumentPathNormalized = NormalizePath(activeDocumentPath);

            // Several documents in the solution may normalize to the same path, for example when
            // one file is linked into several projects; the first of them is taken. Documents
            // without a file path are skipped.
            var activeDocument = workspace.CurrentSolution.Projects.SelectMany(p => p.Documents).FirstOrDefault(d => d.FilePath != null && NormalizePath(d.FilePath) == activeDocumentPathNormalized);
            if (activeDocument == null)
                return true;
            
            // Both values are read by blocking on Result; the ?. only covers a null task, not a
            // null result.
            var semanticModel = activeDocument.GetSemanticModelAsync()?.Result;
            var currentDocumentRoot = activeDocument.GetSyntaxRootAsync()?.Result;

            // Produces one candidate per type declaration, nested types included, since
            // DescendantNodes walks the whole tree. Each candidate is built from the symbol's
            // display string and the project's assembly name.
            var possibleDirectiveValues =
                currentDocumentRoot
                .DescendantNodes()
                .OfType<TypeDeclarationSyntax>()
                .Select(tds => semanticModel.GetDeclaredSymbol(tds))
                .Select(s => new ViewModelDirective(s.ToString(), activeDocument.Project.AssemblyName)).ToList();

            // Every DotVVM project item is parsed through the processed-files cache and kept if
            // any of its directives matches a candidate.
            var viewsWithProperDirectives =
                projectSystemService
                    .GetAllDotvvmProjectItems()
                    .Where(itemInfo => HasOneOfViewModelDirectives(itemInfo.FullPath, possibleDirectiveValues))
                    .ToList();

            if (!viewsWithProperDirectives.Any())
                return true;

            // Exactly one match opens that file directly; two or more are listed so the user can
            // choose.
            if (viewsWithProperDirectives.Count == 1)
            {
                await projectSystemService.ChangeActiveWindowToAsync(viewsWithProperDirectives.Single().FullPath);
                return true;
            }

            await dotvvmTreeItemsPresenter.DisplayResultAsync(viewsWithProperDirectives.Select(item => new DotvvmFileTreeItem(item, projectSystemService, threadingService)));
            return true;
        }

        public async Task<bool> ProcessMarkupToCodeAsync(ITextView textView)
        {
            var context = await contextProvider.GetContextAsync(textView);
            var markupTree = await context.DesignTimeTree.GetRootAsync();
            ISymbol markupControlTypeSymbol = null;
            // baseType takes priority. The viewModel directive is read only when there is no
            // baseType directive or its first DesignTimeBaseTypeDirective has no resolved symbol.
            if (markupTree.Directives.TryGetValue("baseType", out var baseDir))
                markupControlTypeSymbol = baseDir.OfType<DesignTimeBaseTypeDirective>().FirstOrDefault()?.ResultSymbol;
            if (markupControlTypeSymbol == null && markupTree.Directives.TryGetValue("viewModel", out var viewModelDir))
                markupControlTypeSymbol = viewModelDir.OfType<DesignTimeViewModelDirective>().FirstOrDefault()?.ResolvedType?.Symbol;
            // Unlike the code-to-markup direction, this returns false when neither directive
            // resolves to a symbol.
            if (markupControlTypeSymbol == null)
                return false;
            // Navigation uses the Roslyn project of the markup context and cannot be cancelled.
            return workspace.TryGoToDefinition(markupControlTypeSymbol, context.RoslynProject, CancellationToken.None);
        }

        private bool HasOneOfViewModelDirectives(string fileFullPath, IEnumerable<ViewModelDirective> possibleDirectiveValues)
        {
            var syntaxTree = processedFilesCache.GetSyntaxTree(fileFullPath);
            // Contains compares through ViewModelDirective's Equals, checking a directive built
            // from the markup against the candidates built from C# symbols.
            return syntaxTree.Directives.Any(dir =>
                possibleDirectiveValues.Contains(new ViewModelDirective(dir)));
        }
    }
}
