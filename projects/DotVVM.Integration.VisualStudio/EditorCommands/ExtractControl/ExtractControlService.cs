/*
 * Moves a selected range of DotVVM markup into a new markup control. GetSelectedControlsAsync
 * resolves the selection against the design-time tree to the controls it overlaps and their lowest
 * common container. CreateViewModelFromSelectionAsync turns that result into an
 * ExtractedControlViewModel filled with directory and prefix suggestions, the common view model
 * type, namespace imports and properties extracted from the bindings inside the selection.
 * PerformDocumentsChangesAsync later takes that view model, writes the .dotcontrol file and, when
 * properties were extracted, a Roslyn-generated code-behind class. It then replaces the selection
 * with a tag of the new control and can add a registration to the project's
 * IDotvvmStartup.Configure implementation. Failures at both public entry points are sent to the
 * reporting service instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Editing;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Options;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Exceptions;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Dto;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    /// <summary>
    /// Exported through MEF; imported dependencies arrive through the importing constructor, while
    /// the two finders, the path resolver provider and the code generator are created by each
    /// instance itself.
    /// </summary>
    [Export]
    public class ExtractControlService
    {
        /// <summary>
        /// Result of GetSelectedControlsAsync: either a non-empty Error, or the overlapping
        /// Controls together with the CommonRoot they were collected under; Controls and CommonRoot
        /// stay null when Error is set.
        /// </summary>
        private class ControlSelectionInfo
        {
            public DesignTimeControl[] Controls { get; set; }
            public DesignTimeContentNode CommonRoot { get; set; }
            public string Error { get; set; }
            public bool HasError => !string.IsNullOrEmpty(this.Error);
        }

        /// <summary>
        /// Deduplicates properties produced by several bindings: two entries are equal when name,
        /// original markup expression and type display string all match, and two null types count
        /// as equal.
        /// </summary>
        private class ExtractedPropertyComparer : IEqualityComparer<ExtractedPropertyInfo>
        {
            public bool Equals(ExtractedPropertyInfo x, ExtractedPropertyInfo y)
            {
                return string.Equals(x.Name, y.Name)
                    && string.Equals(x.OriginalMarkupExpression, y.OriginalMarkupExpression)
                    && string.Equals(x.Type?.ToDisplayString(), y.Type?.ToDisplayString());
            }

            public int GetHashCode(ExtractedPropertyInfo obj)
            {
                // Combines the same three strings that Equals compares, so equal entries hash
                // alike; unchecked lets the multiply-add wrap on overflow instead of throwing, and
                // null strings hash as 0 through EqualityComparer<string>.Default.
                return unchecked((((552025263 * -1521134295 + EqualityComparer<string>.Default.GetHashCode(obj?.Type?.ToDisplayString())) * -1521134295 +
                    EqualityComparer<string>.Default.GetHashCode(obj?.Name)) * -1521134295 +
                    EqualityComparer<string>.Default.GetHashCode(obj?.OriginalMarkupExpression)));
            }
        }

        /// <summary>
        /// Both messages end up in ControlSelectionInfo.Error and from there in a
        /// SelectionInvalidException, which CreateViewModelFromSelectionAsync reports as
        /// information rather than as an error.
        /// </summary>
        private const string SelectionInvalidError = "Selection does not start or end on DotvvmControl.";
        private const string SelectionCannotCrossProperties = "Selection cannot go across multiple properties.";

        private readonly IDothtmlCompletionContextProvider contextProvider;
        private readonly LowestCommonControlFinder lowestCommonControlFinder = new LowestCommonControlFinder();
        private readonly LowestCommonDataContextFinder lowestCommonDataContextFinder = new LowestCommonDataContextFinder();
        private readonly IProjectSystemService projectSystemService;
        private readonly IInvisibleEditorProvider invisibleEditorProvider;
        private readonly IReportingService reportingService;
        private readonly IDotvvmPropertyExtractorProvider dotvvmPropertyExtractorProvide;
        private readonly IThreadingService threadingService;
        private readonly IFilePathResolverProvider filePathResolverProvider = new FilePathResolverProvider();
        private readonly ICodeGenerator codeGenerator = new RoslynCodeGenerator();
        private readonly Workspace workspace;
        private readonly IDialogsHelper dialogsHelper;

        [ImportingConstructor]
        public ExtractControlService(
            IDothtmlCompletionContextProvider contextProvider,
            IProjectSystemService projectSystemService,
            IInvisibleEditorProvider invisibleEditorProvider,
            IReportingService reportingService,
            IDotvvmPropertyExtractorProvider dotvvmPropertyExtractorProvide,
            IThreadingService threadingService,
            [Import(typeof(VisualStudioWorkspace))] Workspace workspace,
            IDialogsHelper dialogsHelper)
        {
            this.contextProvider = contextProvider;
            this.projectSystemService = projectSystemService;
            this.invisibleEditorProvider = invisibleEditorProvider;
            this.reportingService = reportingService;
            this.dotvvmPropertyExtractorProvide = dotvvmPropertyExtractorProvide;
            this.threadingService = threadingService;
            this.workspace = workspace;
            this.dialogsHelper = dialogsHelper;
        }

        /// <summary>
        /// Answers whether the command can run: false for an empty selection, for any selection
        /// GetSelectedControlsAsync rejects, and when either of the two caught exceptions is
        /// thrown. Exceptions from obtaining the context are outside the try and propagate.
        /// </summary>
        public async Task<bool> IsSelectionValidAsync(ITextView textView)
        {
            var context = await contextProvider.GetContextAsync(textView);
            try
            {
                // A bare caret has equal start and end, so it is rejected before the design-time
                // tree is touched.
                if (textView.Selection.Start == textView.Selection.End)
                {
                    return false;
                }

                return !(await GetSelectedControlsAsync(textView.Selection, context)).HasError;
            }
            catch (SelectionInvalidException)
            {
                // indicate that you can't do anything with the provided selection
                return false;
            }
            catch (ViewModelCreationFailedException)
            {
                // indicate that you can't do anything with the provided selection
                return false;
            }
        }

        /// <summary>
        /// Returns null after reporting on every failure: selection problems as information, view
        /// model creation failures and any other exception as errors. Obtaining the context happens
        /// before the try, so its exceptions reach the caller.
        /// </summary>
        public async Task<ExtractedControlViewModel> CreateViewModelFromSelectionAsync(ITextView textView)
        {
            var dotvvmContext = await contextProvider.GetContextAsync(textView);
            try
            {
                return await CreateViewModelFromSelectionCoreAsync(textView.Selection, textView.TextSnapshot, dotvvmContext);
            }
            catch (SelectionInvalidException e)
            {
                this.reportingService.ReportInfo("Extract control", e.Message);
                return null;
            }
            catch (ViewModelCreationFailedException e)
            {
                this.reportingService.ReportError("Extract control", e.Message);
                return null;
            }
            catch (Exception e)
            {
                this.reportingService.ReportError("Extract control", $"Error occurred while trying gather info for extract control dialog: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Besides building the view model, this widens the editor selection so it covers every
        /// selected control completely, and that widened span is what later gets extracted and
        /// replaced.
        /// </summary>
        private async Task<ExtractedControlViewModel> CreateViewModelFromSelectionCoreAsync(ITextSelection textSelection, ITextSnapshot textSnapshot, DothtmlEditorContext dotvvmContext)
        {
            var selectionInfo = await this.GetSelectedControlsAsync(textSelection, dotvvmContext);
            if (selectionInfo.HasError)
            {
                throw new SelectionInvalidException(selectionInfo.Error);
            }
            // For an element with a closing tag the end of that tag is used, otherwise the node's
            // own end; a selection from inside one opening tag to the middle of a later element's
            // content therefore grows to the end of the later element's closing tag.
            var maxEnd = selectionInfo.Controls.Max(n => n.DothtmlNode.As<DothtmlElementNode>()?.CorrespondingEndTag == null ? n.DothtmlNode.EndPosition : n.DothtmlNode.As<DothtmlElementNode>().CorrespondingEndTag.EndPosition);
            var minStart = selectionInfo.Controls.Min(n => n.DothtmlNode.StartPosition);
            var newSpan = Span.FromBounds(minStart, maxEnd);
            var snapshotSpan = new SnapshotSpan(textSnapshot, newSpan);
            // Reselecting shows the user exactly the text that the tracking span created below
            // will cover.
            textSelection.Select(snapshotSpan, false);
            var filePathResolver = this.filePathResolverProvider.Create(dotvvmContext.Configuration.ApplicationPhysicalPath);
            var dotvvmFilePaths = this.projectSystemService.GetDotvvmFileFullPaths();
            // Suggestions are the web-relative directories of all DotVVM files in the project,
            // dropping blank results and paths starting with "..", which lie above the application
            // root, with duplicates removed.
            var directoryPathSuggestions = dotvvmFilePaths
                .Select(filePathResolver.GetDirectoryWebPath)
                .Where(p => !string.IsNullOrWhiteSpace(p) && !p.StartsWith(".."))
                .Distinct()
                .ToList();
            // "cc" always comes first and Distinct keeps first occurrences, so the default Prefix
            // chosen later is "cc" even when that prefix is also registered in the configuration.
            var prefixSuggestions = new[] { "cc" }
                .Concat(dotvvmContext.Configuration.Markup.Controls.Select(c => c.TagPrefix))
                .Distinct()
                .ToList();

            // The data context shared by all selected controls becomes the @viewModel of the new
            // control and the base the property extractor works against.
            var commonStack = this.GetCommonDataContextStack(selectionInfo.CommonRoot, selectionInfo.Controls, dotvvmContext.ControlResolver);
            var viewModelTypeString = GetViewModelString(commonStack);

            // Span.Contains requires full containment, so a binding only partly inside the widened
            // span is left out.
            var bindings = (await dotvvmContext.DesignTimeTree.GetBindingsAsync())
                .Where(b => newSpan.Contains(b.DothtmlNode.ToSpan()))
                .ToList();
            // Imports come from the data context stacks of those bindings, deduplicated as
            // NamespaceImport values before being turned into @import lines.
            var imports = bindings
                .Where(b => b.DataContextTypeStack != null)
                .SelectMany(b => b.DataContextTypeStack.NamespaceImports)
                .Distinct()
                .Select(this.CreateImport)
                .ToList();

            // Each binding can yield several candidate properties; the comparer collapses repeats
            // such as the same expression used twice with the same name and type.
            var dotvvmPropertyExtractor = this.dotvvmPropertyExtractorProvide.GetExtractor(commonStack, dotvvmContext.ControlResolver.TypeFinder);
            var extractedProperties = bindings.SelectMany(dotvvmPropertyExtractor.GetProperties)
                .Distinct(new ExtractedPropertyComparer());

            return CreateExtractedControlViewModel(textSnapshot, newSpan, directoryPathSuggestions, prefixSuggestions, viewModelTypeString, imports, extractedProperties);
        }

        private ExtractedControlViewModel CreateExtractedControlViewModel(ITextSnapshot textSnapshot, Span newSpan, List<string> directoryPathSuggestions, List<string> usedPrefixes, string viewModelTypeString, List<string> imports, IEnumerable<ExtractedPropertyInfo> extractedProperties)
        {
            // EdgeInclusive tracking makes the span grow with text inserted at its edges, so it
            // still covers the extracted markup when the buffer is edited before
            // PerformDocumentsChangesAsync runs.
            var extractedViewModel = new ExtractedControlViewModel(this, this.threadingService)
            {
                Name = "ExtractedControl",
                ViewModel = viewModelTypeString,
                SelectionSpan = textSnapshot.CreateTrackingSpan(newSpan, SpanTrackingMode.EdgeInclusive),
                DirectoriePathSugestions = new System.Collections.ObjectModel.ObservableCollection<string>(directoryPathSuggestions),
                UsedPrefixSuggestions = new System.Collections.ObjectModel.ObservableCollection<string>(usedPrefixes),
                Prefix = usedPrefixes.FirstOrDefault(),
                DirectoryPath = this.GetLastSelectedDirectoryPath(directoryPathSuggestions),
                Imports = new System.Collections.ObjectModel.ObservableCollection<string>(imports),
                AddToDotvvmStartup = true
            };
            extractedViewModel.NewPropertyInfos = new System.Collections.ObjectModel.ObservableCollection<NewPropertyViewModel>(extractedProperties.Select(p => new NewPropertyViewModel(extractedViewModel)
            {
                Name = p.Name,
                BindingResultTypeName = p.Type.ToDisplayString(),
                OriginalRange = p.OriginalRange,
                Type = p.Type,
                DotvvmPropertyBindingText = p.OriginalMarkupExpression
            }));
            // Run once after the whole collection is assigned, so uniqueness is checked across all
            // property rows together.
            extractedViewModel.ValidatePropertyUnique();
            return extractedViewModel;
        }

        /// <summary>
        /// Reuses the directory remembered from the previous run. If it matches a suggestion
        /// ignoring case, the suggestion's spelling wins, e.g. stored "controls" and suggested
        /// "Controls" gives "Controls"; otherwise the stored value is kept, and only when nothing
        /// is stored the first suggestion is used, which is null when there are none.
        /// </summary>
        private string GetLastSelectedDirectoryPath(List<string> directoryPathSuggestions)
        {
            var lastDirectoryPath = this.dialogsHelper.GetDialogValue(DialogsGuid.ExtractControlFilePath);
            var unChangedFilePath = directoryPathSuggestions.FirstOrDefault(f => f.Equals(lastDirectoryPath, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(unChangedFilePath))
            {
                return unChangedFilePath;
            }
            else
            {
                return lastDirectoryPath ?? directoryPathSuggestions.FirstOrDefault();
            }
        }

        private static string GetViewModelString(IDataContextStack commonStack)
        {
            var commonStackType = commonStack?.DataContextType;
            if (commonStackType == null || commonStackType.FullName == "?")
            {
                return $"<%--DataContext could not be resolved --%>";
            }
            else
            {
                return commonStackType.FullName + ", " + commonStackType.Assembly;
            }
        }

        /// <summary>
        /// Steps one level up to the control that contains the given node. Content inside a
        /// property setter hangs under the setter, so the setter is skipped to reach the control
        /// owning it; a null input, or a parent that is not a content node, gives null.
        /// </summary>
        private static DesignTimeContentNode GetContainingControl(DesignTimeContentNode childControl)
        {
            if (childControl == null)
            {
                return null;
            }
            var parent = childControl.Parent;

            if (parent is DesignTimePropertySetter)
            {
                // for cases when full control is selected
                // e.g. <my:control ...> </my:control> 
                return parent.Parent.CastTo<DesignTimeContentNode>();
            }
            else
            {
                return parent as DesignTimeContentNode;
            }
        }

        private static void EnsureSelectionContainsControls(DesignTimeContentNode startControl, DesignTimeContentNode endControl)
        {
            if (startControl.Is<DesignTimeTreeRoot>() || endControl.Is<DesignTimeTreeRoot>())
            {
                throw new SelectionInvalidException(SelectionInvalidError);
            }
        }

        /// <summary>
        /// Null-tolerant at both levels: a missing context or tree yields a completed task with
        /// null, which GetSelectedControlsAsync reports as an unresolved tree.
        /// </summary>
        private static Task<DesignTimeTreeRoot> GetDesignTimeTreeAsync(DothtmlEditorContext dotvvmContext)
        {
            return dotvvmContext?.DesignTimeTree?.GetRootAsync() ?? Task.FromResult<DesignTimeTreeRoot>(null);
        }

        private static bool HasScopeChangingKeywords(DesignTimeBinding b)
        {
            return b.ResolvedIdentifiers
                .Any(i => i.IsDotvvmKeyword &&
                    i.Symbol.Name != "_this" && i.Symbol.Name != "_page");
        }

        /// <summary>
        /// A null node, such as an element without a closing tag, never intersects. OverlapsWith
        /// needs a non-empty overlap, so a node ending at 10 and a selection starting at 10 do not
        /// intersect.
        /// </summary>
        private static bool HasIntersection(DothtmlNode dothtmlNode, Span selectionSpan)
        {
            if (dothtmlNode == null)
            {
                return false;
            }
            var span = new Span(dothtmlNode.StartPosition, dothtmlNode.Length);
            return span.OverlapsWith(selectionSpan);
        }

        /// <summary>
        /// Invalid selections are reported through ControlSelectionInfo.Error instead of
        /// exceptions, which lets IsSelectionValidAsync use the same logic as a cheap availability
        /// check.
        /// </summary>
        private async Task<ControlSelectionInfo> GetSelectedControlsAsync(ITextSelection textSelection, DothtmlEditorContext dotvvmContext)
        {
            var unitedSelection = Span.FromBounds(textSelection.Start.Position, textSelection.End.Position);
            var designTimeTreeRoot = await GetDesignTimeTreeAsync(dotvvmContext);
            if (designTimeTreeRoot == null)
            {
                return new ControlSelectionInfo
                {
                    Error = ErrorTaggerLogic.TreeNotResolvedMessage
                };
            }
            // Span ends are exclusive, so the last selected character sits at End - 1; a selection
            // [5, 12) looks up the control at 11. An empty span falls back to Start.
            var selectionEnd = unitedSelection.Length >= 1 ? unitedSelection.End - 1 : unitedSelection.Start;

            var startControl = designTimeTreeRoot.FindControl(unitedSelection.Start);
            var endControl = designTimeTreeRoot.FindControl(selectionEnd);

            // An end resolving only to the tree root lies outside every control, so such a
            // selection cannot be extracted.
            if (startControl.Is<DesignTimeTreeRoot>() || endControl.Is<DesignTimeTreeRoot>())
            {
                return new ControlSelectionInfo
                {
                    Error = SelectionInvalidError
                };
            }
            // The lowest common ancestor of the controls at both ends; null when they share none.
            var commonRoot = this.lowestCommonControlFinder.Find(startControl.CastTo<DesignTimeControl>(), endControl.CastTo<DesignTimeControl>());
            if (commonRoot == null)
            {
                return new ControlSelectionInfo
                {
                    Error = SelectionInvalidError
                };
            }
            // When both ends fall inside one control, or the selection starts in the start tag of
            // the lowest common control, the lowest common control is the selected control
            // itself. Its containing control is used instead, so the filter on its children can
            // pick the selected control up.
            if (commonRoot == startControl && (startControl == endControl || unitedSelection.Start < startControl.DothtmlNode.EndPosition))
            {
                commonRoot = GetContainingControl(startControl);
                if (commonRoot == null)
                {
                    return new ControlSelectionInfo
                    {
                        Error = SelectionInvalidError
                    };
                }
            }
            // A control counts as selected when the selection overlaps its start node or its
            // closing tag, so selecting only the closing tag of an element still picks that
            // element.
            var selectedControls = commonRoot.GetAllChildren().OfType<DesignTimeControl>()
                .Where(c => HasIntersection(c.DothtmlNode, unitedSelection) || HasIntersection(c.DothtmlNode.As<DothtmlElementNode>()?.CorrespondingEndTag, unitedSelection))
                .ToArray();

            // Controls placed inside property setters are grouped by property name; two different
            // properties give two groups and the selection is rejected. Controls whose parent is
            // not a setter are not part of this check.
            if (selectedControls.Select(c => c.Parent).OfType<DesignTimePropertySetter>().GroupBy(p => p.Property?.FullName).Count() > 1)
            {
                return new ControlSelectionInfo
                {
                    Error = SelectionCannotCrossProperties
                };
            }

            // Reached when nothing under the common root overlaps the selection, for example when
            // only text between controls was selected.
            if (selectedControls.Length == 0)
            {
                return new ControlSelectionInfo
                {
                    Error = SelectionInvalidError
                };
            }
            return new ControlSelectionInfo
            {
                Controls = selectedControls,
                CommonRoot = commonRoot
            };
        }

        /// <summary>
        /// Finds the data context that all selected controls share, bounded by the common root's
        /// own stack; the result is null when the finder finds no common stack.
        /// </summary>
        private DesignTimeDataContextStack GetCommonDataContextStack(DesignTimeContentNode commonRoot, IEnumerable<DesignTimeContentNode> selectedControls, DesignTimeControlResolver controlResolver)
        {
            var rootStack = commonRoot.DataContextTypeStack;
            var selectedDataContexts = selectedControls.Select(sc =>
                {
                    // if dataContext is set on the control, we need to use its parent's dataContext (because the control hasn't been introduced yet in the moment of the binding usages)
                    if (!(sc is DesignTimeControl control && HasDataContextProperty(control, controlResolver)) || sc.DataContextTypeStack?.Parent == null)
                        return sc.DataContextTypeStack;
                    return sc.DataContextTypeStack.Parent;
                }).ToList<IDataContextStack>();
            // A null result leads to the placeholder comment in GetViewModelString and a null
            // stack passed to the property extractor.
            var lca = this.lowestCommonDataContextFinder.Find(selectedDataContexts, rootStack);
            if (lca == null)
            {
                return null;
            }
            return lca.CastTo<DesignTimeDataContextStack>();
        }

        private string CreateImport(NamespaceImport import)
        {
            if (import.HasAlias)
            {
                return $"@import {import.Alias} = {import.Namespace}";
            }
            else
            {
                return $"@import {import.Namespace}";
            }
        }

        /// <summary>
        /// Copies the extracted text while swapping each property's original binding range for its
        /// replacement expression. Ranges hold buffer positions, and offset turns them into indices
        /// of controlHtml; they are consumed in list order, so the list must be sorted by start and
        /// non-overlapping. Example: offset 100, range start 110, length 12 means at ci 10 the
        /// replacement is appended and ci jumps to 21, the loop then continuing at 22.
        /// </summary>
        private static string ReplaceRanges(string controlHtml, int offset, List<NewPropertyViewModel> dotPropertiesInfos)
        {
            var builder = new StringBuilder("", controlHtml.Length);
            int i = 0;
            for (int ci = 0; ci < controlHtml.Length; ci++)
            {
                var replacementInfo = dotPropertiesInfos.ElementAtOrDefault(i);
                var range = replacementInfo?.OriginalRange;
                var ch = controlHtml[ci];
                if (range != null && range.StartPosition - offset == ci)
                {
                    ci += range.Length - 1;
                    builder.Append(replacementInfo.BindingReplacementExpression);
                    i++;
                }
                else
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// The context is taken from the buffer the tracking span belongs to, so the changes work
        /// against that document's current state.
        /// </summary>
        private async Task<DothtmlFileContext> GetDotvvmContextFromSelectionAsync(ExtractedControlViewModel viewModel)
        {
            var htmlBuffer = viewModel.SelectionSpan.TextBuffer.GetDothtmlBuffer();
            return await contextProvider.GetContextAsync(htmlBuffer);
        }

        /// <summary>
        /// Registration failures are only warnings because the control files and the source
        /// replacement are already done when registration runs; any other exception is reported as
        /// an error and nothing is rethrown.
        /// </summary>
        public async Task PerformDocumentsChangesAsync(ExtractedControlViewModel viewModel)
        {
            try
            {
                await PerformDocumentsChangesCoreAsync(viewModel);
            }
            catch (ControlRegistrationFailedException ex)
            {
                this.reportingService.ReportWarning("Extract control", ex.Message);
            }
            catch (Exception ex)
            {
                this.reportingService.ReportError("Extract control", $"Error occurred while trying to create new control file: {ex.Message}");
            }
        }

        /// <summary>
        /// The order matters: the markup file is written from the tracking span's current text, so
        /// it must be created before ReplaceControlInSourceFile overwrites that text, and
        /// registration comes last so its failure leaves the extracted control usable.
        /// </summary>
        private async Task PerformDocumentsChangesCoreAsync(ExtractedControlViewModel viewModel)
        {
            var dotvvmContext = await GetDotvvmContextFromSelectionAsync(viewModel);
            var pathResolver = this.filePathResolverProvider.Create(dotvvmContext.Configuration.ApplicationPhysicalPath);
            // Saved before the files are created, so the chosen directory is remembered even when
            // creation later fails.
            this.PersistLastSelectedDirectoryPath(viewModel);
            await this.CreateAndAddControlFilesToProjectAsync(viewModel, pathResolver);
            ReplaceControlInSourceFile(viewModel);
            if (viewModel.AddToDotvvmStartup)
            {
                await this.RegisterControlInStartupClassAsync(viewModel, dotvvmContext, pathResolver);
            }
        }

        private void PersistLastSelectedDirectoryPath(ExtractedControlViewModel viewModel)
        {
            this.dialogsHelper.UpdateDialogValue(DialogsGuid.ExtractControlFilePath, viewModel.DirectoryPath);
        }

        /// <summary>
        /// Locates IDotvvmStartup, its Configure method and the single implementation in the
        /// current project; if the implementing type has exactly one ConfigureControls method that
        /// one receives the registration, otherwise Configure does. The generated statement uses
        /// the prefix, the capitalised name and the control's web path.
        /// </summary>
        private async Task RegisterControlInStartupClassAsync(ExtractedControlViewModel viewModel, DothtmlFileContext dotvvmContext, IFilePathResolver pathResolver)
        {
            var iDotvvmConfigTypeSymbol = this.EnsureIDotvvmStartupTypeSymbol(dotvvmContext.ControlResolver);
            var interfaceConfigureMethodSymbol = this.EnsureInterfaceConfigureMethodSymbol(iDotvvmConfigTypeSymbol);
            var configureMethodImplementationSymbol = await this.EnsureConfigureMethodImplementationSymbolInProjectAsync(interfaceConfigureMethodSymbol, dotvvmContext.RoslynSolution, dotvvmContext.RoslynProject);
            // SingleOrDefault throws when several ConfigureControls overloads exist, and that
            // exception ends up as a general error in PerformDocumentsChangesAsync.
            var configureMethodSymbol = configureMethodImplementationSymbol.ContainingType.GetMembers("ConfigureControls")
                .OfType<IMethodSymbol>()
                .SingleOrDefault() ?? configureMethodImplementationSymbol;
            var startupDocumentTree = this.EnsureSyntaxTree(configureMethodSymbol);

            var newSxTree = await startupDocumentTree.GetRootAsync();

            var newCompilationUnitSyntaxNode = codeGenerator.AddMarkupWithCodeRegistrationStatement(
                workspace,
                (CompilationUnitSyntax)newSxTree,
                configureMethodSymbol,
                viewModel.Prefix,
                viewModel.Name.FirstCharToUpper(),
                pathResolver.EnsureFileWebPath(viewModel.DirectoryPath, viewModel.Name, "dotcontrol")
            );

            // The rewritten root replaces the startup document in the current solution and the new
            // solution is handed back to Visual Studio through the workspace.
            var docId = workspace.CurrentSolution.GetDocumentId(startupDocumentTree);
            var newSolution = workspace.CurrentSolution.WithDocumentSyntaxRoot(docId, newCompilationUnitSyntaxNode, PreservationMode.PreserveValue);
            workspace.TryApplyChanges(newSolution);
        }

        /// <summary>
        /// Uses the first declaring syntax reference; a symbol known only from metadata has none,
        /// and registration then fails with an explanatory message.
        /// </summary>
        private SyntaxTree EnsureSyntaxTree(IMethodSymbol methodSymbol)
        {
            var startupDocumentTree = methodSymbol.DeclaringSyntaxReferences.FirstOrDefault()?.SyntaxTree;
            if (startupDocumentTree == null)
            {
                throw new ControlRegistrationFailedException(GetCouldNotRegisterMessage($"{methodSymbol} body could not be located")); ;
            }

            return startupDocumentTree;
        }

        private static string NewMethod(ExtractedControlViewModel viewModel, string firstParameterName, string controlWebPath)
        {
            return $@"
            {firstParameterName}.Markup.AddMarkupControl(""{viewModel.Prefix}"", ""{viewModel.Name.FirstCharToUpper()}"", ""{controlWebPath}"");";
        }

        /// <summary>
        /// Implementations are searched only in the project owning the edited file, and exactly one
        /// must exist; zero or several stop the registration with a message.
        /// </summary>
        private async Task<IMethodSymbol> EnsureConfigureMethodImplementationSymbolInProjectAsync(IMethodSymbol configureMethodSymbol, Solution containingSolution, Project containingProject)
        {
            var configImplementationSymbols = (await SymbolFinder.FindImplementationsAsync(configureMethodSymbol, containingSolution, ImmutableHashSet.ToImmutableHashSet<Project>(new[] { containingProject }))).OfType<IMethodSymbol>().ToList();
            if (configImplementationSymbols.Count == 0)
            {
                throw new ControlRegistrationFailedException(GetCouldNotRegisterMessage("IDotvvmStartup.Configure implementation was not found in current project"));
            }

            if (configImplementationSymbols.Count > 1)
            {
                throw new ControlRegistrationFailedException(GetCouldNotRegisterMessage("there are multiple implementations of IDotvvmStartup.Configure in current project"));
            }

            return configImplementationSymbols.First();
        }

        private IMethodSymbol EnsureInterfaceConfigureMethodSymbol(ITypeSymbol typeSymbol)
        {
            var interfaceConfigureMethod = typeSymbol.GetMember<IMethodSymbol>("Configure", BindingFlags.Public | BindingFlags.Instance);
            return interfaceConfigureMethod ??
                throw new ControlRegistrationFailedException(GetCouldNotRegisterMessage("IDotvvmStartup.Configure was not found in the solution"));
        }

        /// <summary>
        /// A null symbol means the DotVVM startup interface could not be resolved from the
        /// project's references.
        /// </summary>
        private ITypeSymbol EnsureIDotvvmStartupTypeSymbol(DesignTimeControlResolver controlResolver)
        {
            var iDotvvmStartupType = controlResolver.TypeFinder.FindType(typeof(IDotvvmStartup))?.Symbol;
            return iDotvvmStartupType ??
                throw new ControlRegistrationFailedException(GetCouldNotRegisterMessage("IDotvvmStartup was not found in the solution"));
        }

        /// <summary>
        /// Builds the tag that replaces the selection, e.g. prefix "cc", name "myControl" and one
        /// property Title with binding text "value: Title" gives &lt;cc:MyControl Title="{value:
        /// Title}" /&gt;, and with no properties &lt;cc:MyControl /&gt;.
        /// </summary>
        private static void ReplaceControlInSourceFile(ExtractedControlViewModel viewModel)
        {
            var viewModelProperties = viewModel.NewPropertyInfos.Select(p => $"{p.Name}=\"{{{p.DotvvmPropertyBindingText}}}\" ").ToList();
            var replacedViewpodelText = $"<{viewModel.Prefix}:{viewModel.Name.FirstCharToUpper()} {String.Join(" ", viewModelProperties)}/>";
            using (var edit = viewModel.SelectionSpan.TextBuffer.CreateEdit())
            {
                edit.Replace(viewModel.SelectionSpan.GetCurrentSpan(), replacedViewpodelText);
                edit.Apply();
            }
        }

        /// <summary>
        /// A trailing ".dotcontrol" is cut from the name first, e.g. "Menu.dotcontrol" becomes
        /// "Menu". The markup file is added to the project before any code-behind is generated, and
        /// its content is written last, so a code-behind failure leaves an added but empty
        /// .dotcontrol file.
        /// </summary>
        private async Task CreateAndAddControlFilesToProjectAsync(ExtractedControlViewModel viewModel, IFilePathResolver pathResolver)
        {
            if (viewModel.Name.EndsWith(".dotcontrol"))
            {
                viewModel.Name = viewModel.Name.Substring(0, viewModel.Name.IndexOf(".dotcontrol", StringComparison.InvariantCultureIgnoreCase));
            }
            var markupFilePath = pathResolver.EnsureFilePathPhysicalPath(viewModel.DirectoryPath, viewModel.Name, "dotcontrol");
            var zeroProjectInfo = await this.projectSystemService.AddFileToCurrentProjectAsync(markupFilePath);
            var @namespace = zeroProjectInfo.DefaultNamespace;
            var className = viewModel.Name.FirstCharToUpper();
            // Code-behind is produced only when properties were extracted, and the same flag
            // decides whether the markup gets a @baseType directive.
            var codeBehindNeeded = viewModel.NewPropertyInfos.Count > 0;
            if (codeBehindNeeded)
            {
                var project = await this.projectSystemService.GetCurrentProject();
                if (project.IsEmpty())
                {
                    throw new CodeBehindCreationFailedException("Could not find a project to add new files to. Is your file outside of a project?");
                }

                var currentRoslynProject = this.workspace.GetRoslynProject(project.FullName);
                var syntaxGenerator = SyntaxGenerator.GetGenerator(currentRoslynProject);

                var codeBehind = this.CreateControlCodeBehind(viewModel, @namespace, className, syntaxGenerator);
                var pathParts = pathResolver.GetProjectDirectories(viewModel.DirectoryPath, className, "cs");

                // The document is added with empty text under the project folders from pathParts
                // and its root is then replaced by the generated syntax; a failed TryApplyChanges
                // becomes a CodeBehindCreationFailedException.
                var newDocumentId = DocumentId.CreateNewId(currentRoslynProject.Id);
                var newProject = this.workspace.CurrentSolution.AddDocument(newDocumentId, $"{className}.cs", string.Empty, pathParts)
                    .WithDocumentSyntaxRoot(newDocumentId, codeBehind, PreservationMode.PreserveValue);
                var applied = this.workspace.TryApplyChanges(newProject);

                if (!applied)
                {
                    throw new CodeBehindCreationFailedException("Could not update solution with new files.");
                }
            }

            var markupSource = CreateMarkupSource(viewModel, @namespace, className, codeBehindNeeded);
            WriteSourceToFile(markupSource, markupFilePath);
        }

        /// <summary>
        /// Generates a public class deriving from DotvvmMarkupControl in the project's default
        /// namespace with four usings, adds one DotVVM property per extracted property through the
        /// code generator, and formats the result with the workspace's options.
        /// </summary>
        private CompilationUnitSyntax CreateControlCodeBehind(ExtractedControlViewModel viewModel, string @namespace, string className, SyntaxGenerator sxGenerator)
        {
            var baseType = sxGenerator.IdentifierName("DotvvmMarkupControl");
            var cls = sxGenerator.ClassDeclaration(@className, null, Accessibility.Public, default(DeclarationModifiers), baseType, null, null).CastTo<ClassDeclarationSyntax>();
            var markupControlClass = sxGenerator.NamespaceDeclaration(@namespace, cls);
            var newCompilationUnitSyntaxNode = sxGenerator.CompilationUnit(sxGenerator.NamespaceImportDeclaration("System"),
                    sxGenerator.NamespaceImportDeclaration("DotVVM.Framework"),
                    sxGenerator.NamespaceImportDeclaration("DotVVM.Framework.Controls"),
                    sxGenerator.NamespaceImportDeclaration("DotVVM.Framework.Binding"),
                    markupControlClass).CastTo<CompilationUnitSyntax>();

            foreach (var newProp in viewModel.NewPropertyInfos)
            {
                newCompilationUnitSyntaxNode = this.codeGenerator.AddDotvvmProperty(this.workspace, newCompilationUnitSyntaxNode, className, newProp.Name, newProp.Type);
            }

            return Microsoft.CodeAnalysis.Formatting.Formatter.Format(newCompilationUnitSyntaxNode, workspace).CastTo<CompilationUnitSyntax>();
        }

        /// <summary>
        /// Opens the file in an invisible editor and inserts the source at offset 0, in front of
        /// anything its buffer already contains.
        /// </summary>
        private void WriteSourceToFile(string source, string fileName)
        {
            using (var invisibleEditor = this.invisibleEditorProvider.GetEditor(fileName, false, false))
            {
                using (var edit = invisibleEditor.TextBuffer.CreateEdit())
                {
                    edit.Insert(0, source);
                    edit.Apply();
                }
            }
        }

        /// <summary>
        /// Resolves the DataContext property for the control's metadata and reports whether the
        /// control sets it.
        /// </summary>
        private static bool HasDataContextProperty(DesignTimeControl control, DesignTimeControlResolver controlResolver)
        {
            var dataContextProperty = controlResolver.FindProperty(control.Metadata, nameof(DotvvmBindableObject.DataContext), MappingMode.Both);
            return control.TryGetProperty(dataContextProperty, out _);
        }

        private static string CreateMarkupSource(ExtractedControlViewModel viewModel, string @namespace, string className, bool codeBehindNeeded)
        {
            var importsText = string.Join("\n", viewModel.Imports);
            var baseTypeDeclaration = codeBehindNeeded ? "@baseType " + @namespace + "." + className + "\n" : "";
            var viewModelDeclaration = "@viewModel " + viewModel.ViewModel + " \r\n";
            var controlHtml = viewModel.SelectionSpan.GetCurrentText();
            var span = viewModel.SelectionSpan.GetCurrentSpan();
            var replacedControlHtml = ReplaceRanges(controlHtml, span.Start, viewModel.NewPropertyInfos.ToList());

            var source = viewModelDeclaration
                + baseTypeDeclaration + "\r\n"
                + importsText + "\r\n"
                + replacedControlHtml + "\r\n";
            return @source;
        }

        private static string CreateCodeBehindSource(ExtractedControlViewModel viewModel, string @namespace, string className)
        {
            var viewModelProperties = viewModel.NewPropertyInfos.Select(pi => $@"public {pi.BindingResultTypeName} {pi.Name}
        {{
            get {{ return ({pi.BindingResultTypeName})GetValue({pi.Name}Property); }}
            set {{ SetValue({pi.Name}Property, value); }}
        }}
        public static readonly DotvvmProperty {pi.Name}Property
            = DotvvmProperty.Register<{pi.BindingResultTypeName}, {className}>(c => c.{pi.Name}, default({pi.BindingResultTypeName}));").ToList();
            var viewModelPropertiesText = string.Join("\n\n", viewModelProperties);
            return $@"
using System;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Binding;
using DotVVM.Framework;

namespace {@namespace}
{{
    public class {className} : DotvvmMarkupControl
    {{
        {viewModelPropertiesText}
    }}
}}
";
        }

        /// <summary>
        /// Used for every ControlRegistrationFailedException, which PerformDocumentsChangesAsync
        /// shows as a warning telling the user to register the control manually.
        /// </summary>
        private string GetCouldNotRegisterMessage(string reason)
        {
            return $@"New control could not be registered in your startup class,
because {reason}.
You have to register the control yourself in DotVVM startup configuration.";
        }
    }
}
