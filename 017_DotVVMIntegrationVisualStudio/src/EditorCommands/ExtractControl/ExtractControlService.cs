/*
 * Implements the "Extract control" editor command for DotVVM markup: it checks a text selection,
 * builds the data for the extract dialog, and later writes the new markup control, its optional
 * code-behind and its startup registration. IsSelectionValidAsync and
 * CreateViewModelFromSelectionAsync both rely on GetSelectedControlsAsync, which maps the
 * selection onto the design-time tree and finds the common root and the selected child controls.
 * The view-model path then widens the editor selection to whole controls and records it as a
 * tracking span. It also collects directory and prefix suggestions, the common data context type,
 * imports and properties derived from bindings. PerformDocumentsChangesAsync consumes that view
 * model in a fixed order: create the files, replace the selection with the new tag, then
 * optionally register the control through Roslyn. Failures are reported through the reporting
 * service and are not rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Dto;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Exceptions;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Editing;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    /// <summary>
    /// Contains logic to "Extract control" editor context menu button.
    /// </summary>
    [Export]
    public class ExtractControlService
    {
        /// <summary>
        /// Source of the DothtmlEditorContext for a view or buffer, which supplies the design-time
        /// tree, the DotVVM configuration and the control resolver that all of the analysis below
        /// reads.
        /// </summary>
        private readonly IDothtmlCompletionContextProvider contextProvider;
        private readonly LowestCommonControlFinder lowestCommonControlFinder;
        private readonly LowestCommonDataContextFinder lowestCommonDataContextFinder;
        private readonly IProjectSystemService projectSystemService;
        private readonly IInvisibleEditorProvider invisibleEditorProvider;
        private readonly IReportingService reportingService;
        /// <summary>
        /// Turns bindings inside the selection into ExtractedPropertyInfo entries, relative to the
        /// common data context stack passed to GetExtractor.
        /// </summary>
        private readonly IDotvvmPropertyExtractorProvider dotvvmPropertyExtractorProvide;
        private readonly IThreadingService threadingService;
        /// <summary>
        /// A resolver is created per operation from the application's physical path, so web paths
        /// and physical paths are always computed against the current project configuration.
        /// </summary>
        private readonly IFilePathResolverProvider filePathResolverProvider;
        /// <summary>
        /// Roslyn-based generator shared by code-behind creation (AddDotvvmProperty) and startup
        /// registration (AddMarkupWithCodeRegistrationStatement).
        /// </summary>
        private readonly ICodeGenerator codeGenerator;
        /// <summary>
        /// Imported with the explicit VisualStudioWorkspace contract; every solution edit in this
        /// class goes through TryApplyChanges on this workspace.
        /// </summary>
        private readonly Microsoft.CodeAnalysis.Workspace workspace;
        /// <summary>
        /// Persists the last chosen target directory between invocations of the dialog.
        /// </summary>
        private readonly IDialogsHelper dialogsHelper;

        /// <summary>
        /// MEF composes the class through this constructor.
        /// </summary>
        [ImportingConstructor]
        public ExtractControlService(
            IDothtmlCompletionContextProvider contextProvider,
            IProjectSystemService projectSystemService,
            IInvisibleEditorProvider invisibleEditorProvider,
            IReportingService reportingService,
            IDotvvmPropertyExtractorProvider dotvvmPropertyExtractorProvide,
            IThreadingService threadingService,
            [Import(typeof(VisualStudioWorkspace))]
            Microsoft.CodeAnalysis.Workspace workspace,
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

            // These four helpers are constructed directly instead of being imported, so
            // composition cannot replace them.
            lowestCommonControlFinder = new LowestCommonControlFinder();
            lowestCommonDataContextFinder = new LowestCommonDataContextFinder();
            filePathResolverProvider = new FilePathResolverProvider();
            codeGenerator = new RoslynCodeGenerator();
        }

        /// <summary>
        /// Runs the same selection analysis as the real command but discards the result; only the
        /// two selection and view-model exceptions become false, and any other exception propagates
        /// to the caller.
        /// </summary>
        public async Task<bool> IsSelectionValidAsync(ITextView textView)
        {
            // The context is fetched outside the try block, so a failure here is not turned into
            // false.
            var context = await contextProvider.GetContextAsync(textView);
            try
            {
                // A caret without a selection is rejected before any tree work, although
                // GetSelectedControlsAsync would otherwise treat it as a single position.
                if (textView.Selection.Start == textView.Selection.End)
                {
                    return false;
                }
                await GetSelectedControlsAsync(textView.Selection, context);
                return true;
            }
            catch (SelectionInvalidException)
            {
                return false;
            }
            catch (ViewModelCreationFailedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the view model for all UI components from currently selected text in DotVVM markup.
        /// </summary>
        public async Task<ExtractedControlViewModel> CreateViewModelFromSelectionAsync(ITextView textView)
        {
            var context = await contextProvider.GetContextAsync(textView);
            try
            {
                // Invalid selections are reported as info, and view-model failures and any other
                // exception as errors; in every failure case null is returned, so callers must
                // treat null as "do not open the dialog".
                return await CreateViewModelFromSelectionCoreAsync(textView.Selection, textView.TextSnapshot, context);
            }
            catch (SelectionInvalidException e)
            {
                reportingService.ReportInfo("Extract control", e.Message);
                return null;
            }
            catch (ViewModelCreationFailedException e)
            {
                reportingService.ReportError("Extract control", e.Message);
                return null;
            }
            catch (Exception e)
            {
                reportingService.ReportError("Extract control", "Error occurred while trying gather info for extract control dialog: " + e.Message);
                return null;
            }
        }

        private async Task<ExtractedControlViewModel> CreateViewModelFromSelectionCoreAsync(ITextSelection textSelection, ITextSnapshot textSnapshot, DothtmlEditorContext dotvvmContext)
        {
            var controlSelectionInfo = await GetSelectedControlsAsync(textSelection, dotvvmContext);

            // For an element with a matching end tag, the end tag's end is used so the closing tag
            // is included; other nodes use their own end. The maximum over all selected controls
            // gives the new end.
            var newEndPosition = controlSelectionInfo.Controls.Max(n => n.DothtmlNode.As<DothtmlElementNode>()?.CorrespondingEndTag == null ? n.DothtmlNode.EndPosition : n.DothtmlNode.As<DothtmlElementNode>().CorrespondingEndTag.EndPosition);
            var newStartPosition = controlSelectionInfo.Controls.Min(n => n.DothtmlNode.StartPosition);
            // Example: controls spanning 10–25 and 30–41 whose closing tag ends at 48 give the
            // span [10, 48), even if the user selected only 15–35.
            var newSpan = Span.FromBounds(newStartPosition, newEndPosition);
            var newSnapshotSpan = new SnapshotSpan(textSnapshot, newSpan);
            // The editor selection is widened to whole controls so the user sees exactly what will
            // be extracted; the same span becomes the view model's tracking span.
            textSelection.Select(newSnapshotSpan, false);

            var pathResolver = filePathResolverProvider.Create(dotvvmContext.Configuration.ApplicationPhysicalPath);
            var dotvvmControlPaths = await projectSystemService.GetDotvvmFileFullPathsAsync();
            // Each known DotVVM file is mapped to its directory web path, and blank results and
            // duplicates are dropped.
            var directoryPathSuggestions = dotvvmControlPaths.Select(pathResolver.GetDirectoryWebPath).Where(p => !string.IsNullOrWhiteSpace(p)).Distinct().ToList();
            // "cc" comes first and Distinct keeps first occurrences, so it stays first and becomes
            // the default Prefix in CreateExtractedControlViewModel.
            var prefixSuggestions = (new[] {"cc"}.Concat(dotvvmContext.Configuration.Markup.Controls.Select(c => c.TagPrefix))).Distinct().ToList();

            var commonStack = GetCommonDataContextStack(controlSelectionInfo.CommonRoot, controlSelectionInfo.Controls, dotvvmContext.ControlResolver);

            string viewModelTypeString = GetViewModelString(commonStack);

            // Span.Contains with a span is true only for full containment, so a binding that only
            // partly overlaps the widened span is ignored.
            var bindings = (await dotvvmContext.DesignTimeTree.GetBindingsAsync())
                    .Where(b => newSpan.Contains(b.DothtmlNode.ToSpan())).ToList();

            // Namespace imports from every binding's data context stack are deduplicated before
            // they are formatted, so each @import directive appears once.
            var imports = bindings.Where(b => b.DataContextTypeStack != null).SelectMany(b => b.DataContextTypeStack?.NamespaceImports).Distinct().Select(CreateImport).ToList();

            var extractor = dotvvmPropertyExtractorProvide.GetExtractor(commonStack, dotvvmContext.ControlResolver.TypeFinder);
            // The comparer treats properties with the same name, markup expression and type
            // display name as one, so a binding repeated in the selection yields a single
            // property.
            var foundProperties = bindings.SelectMany(extractor.GetProperties).Distinct(new ExtractedPropertyComparer());

            return CreateExtractedControlViewModel(textSnapshot, newSpan, directoryPathSuggestions, prefixSuggestions, viewModelTypeString, imports, foundProperties);
        }

        private async Task<ControlSelectionInfo> GetSelectedControlsAsync(ITextSelection textSelection, DothtmlEditorContext dotvvmContext)
        {
            // ITextSelection keeps Start at or before End, so the span is valid whichever way the
            // user dragged.
            var unitedSelection = Span.FromBounds((int)textSelection.Start.Position, (int)textSelection.End.Position);

            // Throws ViewModelCreationFailedException when no tree is available; the result is
            // cast to DesignTimeContentNode for FindControl.
            var designTimeTree = (DesignTimeContentNode)await EnsureDesignTimeTreeAsync(dotvvmContext);

            var startControl = designTimeTree.FindControl(unitedSelection.Start);
            // The span end is exclusive, so the last selected character is End - 1. Example:
            // selection [10, 20) looks up the control at 19; a zero-length span reuses Start.
            int endSelection = unitedSelection.Length >= 1 ? unitedSelection.End - 1 : unitedSelection.Start;

            var endControl = designTimeTree.FindControl(endSelection);

            // Both ends must resolve to a control and not to the tree root, or the selection is
            // rejected.
            EnsureSelectionContainsControls(startControl, endControl);

            var currentCommon = lowestCommonControlFinder.Find(startControl.CastTo<DesignTimeControl>(), endControl.CastTo<DesignTimeControl>());
            // When the selection lies inside one control, or starts in the start tag of the lowest
            // common ancestor, the lowest common ancestor is that control itself; its container
            // becomes the root instead, so the control is listed among the children that get
            // extracted.
            if (ReferenceEquals(currentCommon, startControl) && (ReferenceEquals(startControl, endControl) || unitedSelection.Start < startControl.DothtmlNode.EndPosition))
            {
                // GetContainingControl steps over a property setter to its owning control, so the
                // common root is always a content node.
                currentCommon = GetContainingControl(startControl);
            }

            return new ControlSelectionInfo
            {
                Controls = EnsureSelectedControls(unitedSelection, currentCommon),
                CommonRoot = currentCommon
            };
        }

        private ExtractedControlViewModel CreateExtractedControlViewModel(ITextSnapshot textSnapshot, Span newSpan, List<string> directoryPathSuggestions,
            List<string> usedPrefixes, string viewModelTypeString, List<string> imports, IEnumerable<ExtractedPropertyInfo> extractedProperties)
        {
            // The EdgeInclusive tracking span keeps the extracted range valid while the buffer
            // changes before the documents are edited, and it grows with text inserted at its
            // edges.
            var extractedViewModel = new ExtractedControlViewModel(this, threadingService)
            {
                Name = "extractedControl",
                ViewModel = viewModelTypeString,
                SelectionSpan = textSnapshot.CreateTrackingSpan(newSpan, SpanTrackingMode.EdgeInclusive),
                DirectoriePathSugestions = new System.Collections.ObjectModel.ObservableCollection<string>(directoryPathSuggestions),
                UsedPrefixSuggestions = new System.Collections.ObjectModel.ObservableCollection<string>(usedPrefixes),
                Prefix = usedPrefixes.FirstOrDefault(),
                DirectoryPath = GetLastSelectedDirectoryPath(directoryPathSuggestions),
                Imports = new System.Collections.ObjectModel.ObservableCollection<string>(imports),
                AddToDotvvmStartup = true
            };
            // Property entries are created after the view model because each NewPropertyViewModel
            // is constructed with a reference to its parent.
            extractedViewModel.NewPropertyInfos = new System.Collections.ObjectModel.ObservableCollection<NewPropertyViewModel>(
                extractedProperties.Select(p => new NewPropertyViewModel(extractedViewModel)
                {
                    Name = p.Name,
                    BindingResultTypeName = p.Type.ToDisplayString(),
                    OriginalRange = p.OriginalRange,
                    Type = p.Type,
                    DotvvmPropertyBindingText = p.OriginalMarkupExpression
                }));
            // Uniqueness is checked once the full list exists, since the extractor may produce
            // different properties that share a name.
            extractedViewModel.ValidatePropertyUnique();
            return extractedViewModel;
        }

        /// <summary>
        /// Returns the path last time saved or first item of suggested paths.
        /// </summary>
        private string GetLastSelectedDirectoryPath(List<string> directoryPathSuggestions)
        {
            // A case-insensitive match returns the suggestion's own casing. Otherwise the stored
            // path is used even when it is not among the suggestions, and only when nothing is
            // stored is the first suggestion used (null for an empty list).
            var lastDirectoryPath = dialogsHelper.GetDialogValue(DialogsGuid.ExtractControlFilePath);
            var matchedPath = directoryPathSuggestions.FirstOrDefault(
                f => f.Equals(lastDirectoryPath, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrEmpty(matchedPath))
            {
                return matchedPath;
            }

            return lastDirectoryPath ?? directoryPathSuggestions.FirstOrDefault();
        }

        private static string GetViewModelString(IDataContextStack commonStack)
        {
            // A type whose FullName is "?" counts as unresolved. A resolved type yields "FullName,
            // Assembly" for the @viewModel directive; otherwise a server comment placeholder is
            // written into that directive instead.
            var type = commonStack?.DataContextType;
            return type != null && type.FullName != "?" ?
                    type.FullName + ", " + type.Assembly :
                    "<%--DataContext could not be resolved --%>";
        }

        /// <summary>
        /// If property setter is found as parent, the control content of setter (node of that control)
        /// should be returned. Otherwise the parent content node is returned.
        /// If none of these cases are true, an invalid operation exception is thrown.
        /// </summary>
        private static DesignTimeContentNode GetContainingControl(DesignTimeContentNode childControl)
        {
            // A null child gives null, which EnsureSelectedControls then passes through as a null
            // control list.
            if (childControl == null)
            {
                return null;
            }

            var parentNode = childControl.Parent;
            // A control inside a property setter, such as a template, resolves to the control that
            // owns the setter, not to the setter itself.
            if (parentNode is DesignTimePropertySetter propertySetter)
            {
                return propertySetter.Parent.CastTo<DesignTimeContentNode>();
            }
            if (parentNode is DesignTimeContentNode node)
            {
                return node;
            }

            throw new InvalidOperationException($"Cannot get containing node for node type {parentNode.GetType()}");
        }

        /// <summary>
        /// Finds all controls in the selection. Throws an exception when selection
        /// containing property setter is not valid, returns null when <paramref name="common"/> is null.
        /// </summary>
        private static List<DesignTimeControl> EnsureSelectedControls(Span unitedSelection, DesignTimeContentNode common)
        {
            if (common == null)
            {
                return null;
            }

            // A child counts as selected when either its start node or its corresponding end tag
            // overlaps the selection, so a selection that only touches a closing tag still
            // includes the element.
            var selectedControls = common.GetAllChildren().OfType<DesignTimeControl>().Where(c =>
                        HasIntersection(c.DothtmlNode, unitedSelection) ||
                        HasIntersection(c.DothtmlNode.As<DothtmlElementNode>()?.CorrespondingEndTag, unitedSelection)).ToList();

            if (!selectedControls.Any())
            {
                throw new SelectionInvalidException("Selection is empty.");
            }

            // Controls placed under property setters are grouped by the property's full name; more
            // than one group means the selection spans several properties, which a single
            // extracted control cannot reproduce.
            if (selectedControls.Select(c => c.Parent).OfType<DesignTimePropertySetter>().GroupBy(p => p.Property?.FullName).Count() > 1)
            {
                throw new SelectionInvalidException("Selection cannot go across multiple properties.");
            }

            return selectedControls;
        }

        private static void EnsureSelectionContainsControls(DesignTimeContentNode startControl, DesignTimeContentNode endControl)
        {
            // A root result means that a selection end lies outside every control.
            if (startControl.Is<DesignTimeTreeRoot>() || endControl.Is<DesignTimeTreeRoot>())
            {
                throw new SelectionInvalidException("Selection does not start or end on DotvvmControl.");
            }
        }

        /// <summary>
        /// A null context, a null design-time tree and a null root all end in
        /// ViewModelCreationFailedException carrying the error tagger's tree-not-resolved message.
        /// </summary>
        private static async Task<DesignTimeTreeRoot> EnsureDesignTimeTreeAsync(DothtmlEditorContext dotvvmContext) =>
            (dotvvmContext?.DesignTimeTree == null ? null : await dotvvmContext.DesignTimeTree.GetRootAsync())
                    ?? throw new ViewModelCreationFailedException(ErrorTaggerLogic.TreeNotResolvedMessage);

        private static bool HasScopeChangingKeywords(DesignTimeBinding b)
        {
            // True when the binding resolves a DotVVM keyword other than _this and _page.
            return b.ResolvedIdentifiers.Any(i => i.IsDotvvmKeyword && i.Symbol.Name != "_this" && i.Symbol.Name != "_page");
        }

        private static bool HasIntersection(DothtmlNode dothtmlNode, Span selectionSpan)
        {
            if (dothtmlNode == null)
            {
                return false;
            }

            // OverlapsWith needs a non-empty intersection. Example: a node [5, 10) and a selection
            // [10, 15) only touch, so they do not intersect.
            var dothtmlNodeSpan = new Span(dothtmlNode.StartPosition, dothtmlNode.Length);
            return dothtmlNodeSpan.OverlapsWith(selectionSpan);
        }

        /// <summary>
        /// Generates a datacontext stack for the new control (one that will be extracted from
        /// currently selected text in dotvvm editor.
        /// </summary>
        private DesignTimeDataContextStack GetCommonDataContextStack(DesignTimeContentNode commonRoot, IEnumerable<DesignTimeContentNode> selectedControls, DesignTimeControlResolver controlResolver)
        {
            // The common root's stack is the starting point; each selected control contributes the
            // stack it is evaluated in from outside.
            var commonStack = commonRoot.DataContextTypeStack;
            var currentControlStacksWithoutThemselves = selectedControls
                .Select(sc =>
                {
                    if (sc is DesignTimeControl control)
                    {
                        if (HasDataContextProperty(control, controlResolver))
                        {
                            // A control that sets DataContext itself carries a stack that already
                            // contains its new context, so its parent stack, the one outside the
                            // control, is used instead; with no parent the control's own stack is
                            // kept.
                            return sc.DataContextTypeStack?.Parent == null ? sc.DataContextTypeStack : sc.DataContextTypeStack.Parent;
                        }
                        return sc.DataContextTypeStack;
                    }
                    return sc.DataContextTypeStack;
                })
                .ToList();

            // The finder reduces all of those stacks and the root stack to the lowest common one,
            // which becomes the new control's view model type.
            return lowestCommonDataContextFinder.Find(currentControlStacksWithoutThemselves, commonStack).CastTo<DesignTimeDataContextStack>();
        }

        private string CreateImport(NamespaceImport import)
        {
            // Example: alias "m" with namespace "My.Models" gives "@import m = My.Models"; without
            // an alias it gives "@import My.Models".
            return import.HasAlias ? $"@import {import.Alias} = {import.Namespace}" : $"@import {import.Namespace}";
        }

        /// <summary>
        /// Offset is the buffer position where controlHtml starts, turning each property's buffer
        /// range into an index into the string. Properties must be ordered by start position and
        /// not overlap, because only the next pending one is checked.
        /// </summary>
        private static string ReplaceRanges(string controlHtml, int offset, List<NewPropertyViewModel> dotPropertiesInfos)
        {
            var result = new StringBuilder(string.Empty, controlHtml.Length);
            var currentBindingIndex = 0;
            for (var cursor = 0; cursor < controlHtml.Length; cursor++)
            {
                // Past the last property ElementAtOrDefault returns null, so the rest of the
                // markup is copied unchanged.
                var prop = dotPropertiesInfos.ElementAtOrDefault(currentBindingIndex);
                var range = prop?.OriginalRange;
                var c = controlHtml[cursor];
                if (range != null && range.StartPosition - offset == cursor)
                {
                    // The cursor skips the whole original range; the loop increment adds the final
                    // 1. Example: offset 100, range start 108 and length 10 replace indexes 8–17,
                    // and copying resumes at 18.
                    cursor += range.Length - 1;
                    result.Append(prop.BindingReplacementExpression);
                    currentBindingIndex++;
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Performs all necessary changes in the document, such as creating new control markup file,
        /// creating code-behind for it and registering the new control in DotvvmStartup.
        /// </summary>
        public async Task PerformDocumentsChangesAsync(ExtractedControlViewModel viewModel)
        {
            // Registration is the last step, so its failure is only a warning: the files and the
            // source replacement are already done. Every other exception is reported as an error
            // and nothing is rethrown.
            try
            {
                await PerformDocumentsChangesCoreAsync(viewModel);
            }
            catch (ControlRegistrationFailedException e)
            {
                reportingService.ReportWarning("Extract control", e.Message);
            }
            catch (Exception e)
            {
                reportingService.ReportError("Extract control", "Error occurred while trying to create new control file: " + e.Message);
            }
        }

        private async Task PerformDocumentsChangesCoreAsync(ExtractedControlViewModel viewModel)
        {
            // The context is taken from the buffer behind the tracking span, so the active view is
            // not needed at this point.
            var dotvvmContext = await GetDotvvmContextFromSelectionAsync(viewModel);
            var pathResolver = filePathResolverProvider.Create(dotvvmContext.Configuration.ApplicationPhysicalPath);
            // The directory is remembered before any file is created, so it is kept even if a
            // later step throws.
            PersistLastSelectedDirectoryPath(viewModel);

            // The files must be created before the replacement, because CreateMarkupSource reads
            // the current text of SelectionSpan; replacing first would lose the extracted markup.
            await CreateAndAddControlFilesToProjectAsync(viewModel, pathResolver);
            ReplaceControlInSourceFile(viewModel);

            if (viewModel.AddToDotvvmStartup)
            {
                await RegisterControlInStartupClassAsync(viewModel, dotvvmContext, pathResolver);
            }
        }

        private void PersistLastSelectedDirectoryPath(ExtractedControlViewModel viewModel)
        {
            dialogsHelper.UpdateDialogValue(DialogsGuid.ExtractControlFilePath, viewModel.DirectoryPath);
        }

        private async Task RegisterControlInStartupClassAsync(ExtractedControlViewModel viewModel,
            DothtmlFileContext dotvvmContext, IFilePathResolver pathResolver)
        {
            // The chain runs from the IDotvvmStartup type through its Configure method to the
            // single implementation in the current project; each missing link throws
            // ControlRegistrationFailedException.
            var typeSymbol = EnsureIDotvvmStartupTypeSymbol(dotvvmContext.ControlResolver);

            var configureMethodSymbol = EnsureInterfaceConfigureMethodSymbol(typeSymbol);

            var configureMethodImplSymbol = await EnsureConfigureMethodImplementationSymbolInProjectAsync(configureMethodSymbol,
                dotvvmContext.RoslynSolution, dotvvmContext.RoslynProject);

            // A ConfigureControls method in the implementing class is preferred over Configure;
            // SingleOrDefault throws if several overloads exist, which surfaces as a general
            // error.
            var applyChangesMethodSymbol = configureMethodImplSymbol.ContainingType.GetMembers("ConfigureControls").OfType<IMethodSymbol>().SingleOrDefault();

            var preferredConfigurationMethod = applyChangesMethodSymbol ?? configureMethodImplSymbol;
            var startupDocumentTree = EnsureSyntaxTree(preferredConfigurationMethod);

            // The registration uses the same prefix and capitalised name as the replacement tag,
            // plus the web path of the new .dotcontrol file.
            var newRoot = codeGenerator.AddMarkupWithCodeRegistrationStatement(workspace,
                (CompilationUnitSyntax)await startupDocumentTree.GetRootAsync(),
                preferredConfigurationMethod,
                viewModel.Prefix, viewModel.Name.FirstCharToUpper(), pathResolver.EnsureFileWebPath(viewModel.DirectoryPath, viewModel.Name, "dotcontrol"));
            var documentId = workspace.CurrentSolution.GetDocumentId(startupDocumentTree);
            // The rewritten root replaces the startup document in the current solution, and the
            // result is applied through the workspace.
            var solution = workspace.CurrentSolution.WithDocumentSyntaxRoot(documentId, newRoot, PreservationMode.PreserveValue);
            workspace.TryApplyChanges(solution);
        }

        private SyntaxTree EnsureSyntaxTree(IMethodSymbol methodSymbol)
        {
            // Only the first declaring syntax reference is used; a symbol that comes solely from
            // metadata has none and leads to a registration failure.
            var documentSyntaxReference = methodSymbol.DeclaringSyntaxReferences.FirstOrDefault();
            var issue = documentSyntaxReference?.SyntaxTree;
            if (issue == null)
            {
                throw new ControlRegistrationFailedException(this.GetCouldNotRegisterMessage(methodSymbol.ToString() + " body could not be located"));
            }

            return issue;
        }

        private static string NewMethod(ExtractedControlViewModel viewModel, string firstParameterName, string controlWebPath)
        {
            // Example: config, cc, myControl and Controls/MyControl.dotcontrol give a new line
            // indented by twelve spaces with config.Markup.AddMarkupControl("cc", "MyControl",
            // "Controls/MyControl.dotcontrol");
            return $"\r\n            {firstParameterName}.Markup.AddMarkupControl(\"{viewModel.Prefix}\", \"{viewModel.Name.FirstCharToUpper()}\", \"{controlWebPath}\");";
        }

        /// <summary>
        /// Returns the method symbol of the configure method implementation from the current project.
        /// <exception cref="ControlRegistrationFailedException">can return exception if method was not found or more than 1 implementation is present.</exception>
        /// </summary>
        private async Task<IMethodSymbol> EnsureConfigureMethodImplementationSymbolInProjectAsync(
            IMethodSymbol configureMethodSymbol, Microsoft.CodeAnalysis.Solution containingSolution, Microsoft.CodeAnalysis.Project containingProject)
        {
            // The implementation search is limited to the current project, so implementations
            // elsewhere in the solution neither count nor conflict.
            var candidateSymbols = (await SymbolFinder.FindImplementationsAsync(configureMethodSymbol, containingSolution, ImmutableHashSet.ToImmutableHashSet(new[] { containingProject }))).OfType<IMethodSymbol>().ToList();

            if (candidateSymbols.Count == 0)
            {
                throw new ControlRegistrationFailedException(GetCouldNotRegisterMessage("IDotvvmStartup.Configure implementation was not found in current project"));
            }
            if (candidateSymbols.Count > 1)
            {
                throw new ControlRegistrationFailedException(this.GetCouldNotRegisterMessage("there are multiple implementations of IDotvvmStartup.Configure in current project"));
            }

            return candidateSymbols.First();
        }

        private IMethodSymbol EnsureInterfaceConfigureMethodSymbol(ITypeSymbol typeSymbol)
        {
            var configureMethodSymbol = typeSymbol.GetMember<IMethodSymbol>("Configure", BindingFlags.Instance | BindingFlags.Public);
            return configureMethodSymbol ?? throw new ControlRegistrationFailedException(this.GetCouldNotRegisterMessage("IDotvvmStartup.Configure was not found in the solution"));
        }

        private ITypeSymbol EnsureIDotvvmStartupTypeSymbol(DesignTimeControlResolver controlResolver)
        {
            // The startup interface is located through the design-time type finder, so it must be
            // resolvable from the project's references.
            var startupTypeSymbol = controlResolver.TypeFinder.FindType(typeof(IDotvvmStartup))?.Symbol;
            return startupTypeSymbol ?? throw new ControlRegistrationFailedException(this.GetCouldNotRegisterMessage("IDotvvmStartup was not found in the solution"));
        }

        private static void ReplaceControlInSourceFile(ExtractedControlViewModel viewModel)
        {
            // Each property becomes Name="{binding text}" followed by a space. Example: cc,
            // myControl and Title with "value: Title" give <cc:MyControl Title="{value: Title}"
            // />; without properties the result is <cc:MyControl />.
            var dotvvmPropertyTextList = viewModel.NewPropertyInfos.Select(p => p.Name + "=\"{" + p.DotvvmPropertyBindingText + "}\" ").ToList();
            string replacementString = $"<{viewModel.Prefix}:{viewModel.Name.FirstCharToUpper()} {string.Join(" ", dotvvmPropertyTextList)}/>";
            using (var edit = viewModel.SelectionSpan.TextBuffer.CreateEdit())
            {
                // The tracking span's current span is replaced, so edits made elsewhere while the
                // dialog was open do not shift the target.
                edit.Replace(viewModel.SelectionSpan.GetCurrentSpan(), replacementString);
                edit.Apply();
            }
        }

        private async Task<DothtmlFileContext> GetDotvvmContextFromSelectionAsync(ExtractedControlViewModel viewModel)
        {
            var buffer = viewModel.SelectionSpan.TextBuffer.GetDothtmlBuffer();
            return await contextProvider.GetContextAsync(buffer);
        }

        private async Task CreateAndAddControlFilesToProjectAsync(ExtractedControlViewModel viewModel, IFilePathResolver pathResolver)
        {
            // Example: "Foo.dotcontrol" becomes "Foo". The view model's Name is changed in place,
            // so the later tag replacement and registration also use the stripped name.
            if (viewModel.Name.EndsWith(".dotcontrol"))
            {
                viewModel.Name = viewModel.Name.Substring(0, viewModel.Name.IndexOf(".dotcontrol", StringComparison.InvariantCultureIgnoreCase));
            }
            var markupFilePath = pathResolver.EnsureFilePathPhysicalPath(viewModel.DirectoryPath, viewModel.Name, "dotcontrol");

            // The file is added to the project first, which supplies the default namespace; its
            // content is written only at the end by WriteSourceToFile.
            var projectFileInfo = await projectSystemService.AddFileToCurrentProjectAsync(markupFilePath);
            var @namespace = projectFileInfo.DefaultNamespace.Value;
            var className = viewModel.Name.FirstCharToUpper();
            // Code-behind is generated only when properties were extracted; otherwise the markup
            // gets no @baseType directive.
            var codeBehindNeeded = viewModel.NewPropertyInfos.Count > 0;
            if (codeBehindNeeded)
            {
                var projectInfo = await projectSystemService.GetCurrentProjectAsync();
                var dotvvmProject = this.workspace.GetRoslynProject(projectInfo.FullName);
                var sxGenerator = SyntaxGenerator.GetGenerator(dotvvmProject);
                var converted = CreateControlCodeBehind(viewModel, @namespace, className, sxGenerator);

                var folderNames = pathResolver.GetProjectDirectories(viewModel.DirectoryPath, className, "cs");
                var documentId = DocumentId.CreateNewId(dotvvmProject.Id);
                // The new C# document is placed in the project folders that match the chosen
                // directory.
                var newSolution = workspace.CurrentSolution.AddDocument(documentId, $"{className}.cs", string.Empty, folderNames)
                    .WithDocumentSyntaxRoot(documentId, converted, PreservationMode.PreserveValue);
                if (!workspace.TryApplyChanges(newSolution))
                {
                    // This exception is caught as a general error, and the markup source is then
                    // not written to the file added above.
                    throw new CodeBehindCreationFailedException("Could not update solution with new files.");
                }
            }

            var source = CreateMarkupSource(viewModel, @namespace, className, codeBehindNeeded);
            WriteSourceToFile(source, markupFilePath);
        }

        private CompilationUnitSyntax CreateControlCodeBehind(ExtractedControlViewModel viewModel, string @namespace,
            string className, SyntaxGenerator sxGenerator)
        {
            // The class derives from DotvvmMarkupControl, lives in the project's default
            // namespace, and gets one DotVVM property per extracted property before formatting.
            var baseTypeIdentifierSyntax = sxGenerator.IdentifierName("DotvvmMarkupControl");
            var classDefinitionSyntax = sxGenerator.ClassDeclaration(className, accessibility: Accessibility.Public, baseType: baseTypeIdentifierSyntax).CastTo<ClassDeclarationSyntax>();
            var namespaceSyntax = sxGenerator.NamespaceDeclaration(@namespace, classDefinitionSyntax);
            var compilationUnit = sxGenerator.CompilationUnit(sxGenerator.NamespaceImportDeclaration("System"), sxGenerator.NamespaceImportDeclaration("DotVVM.Framework"),
                sxGenerator.NamespaceImportDeclaration("DotVVM.Framework.Controls"), sxGenerator.NamespaceImportDeclaration("DotVVM.Framework.Binding"),
                namespaceSyntax).CastTo<CompilationUnitSyntax>();
            foreach (var prop in viewModel.NewPropertyInfos)
            {
                compilationUnit = codeGenerator.AddDotvvmProperty(workspace, compilationUnit,
                    className, prop.Name, prop.Type);
            }

            return Formatter.Format(compilationUnit, this.workspace).CastTo<CompilationUnitSyntax>();
        }

        private void WriteSourceToFile(string source, string fileName)
        {
            // The invisible editor edits the file without showing it; inserting at position 0
            // places the source before any content the file already has.
            using (var invisibleEditor = invisibleEditorProvider.GetEditor(fileName, false, false))
            using (var edit = invisibleEditor.TextBuffer.CreateEdit())
            {
                edit.Insert(0, source);
                edit.Apply();
            }
        }

        private static bool HasDataContextProperty(DesignTimeControl control, DesignTimeControlResolver controlResolver)
        {
            // The DataContext property is looked up from the control's metadata, and
            // TryGetProperty is true only when this control sets it.
            return control.TryGetProperty(controlResolver.FindProperty(control.Metadata, "DataContext"), out _);
        }

        /// <summary>
        /// Creates the markup source for the new control.
        /// </summary>
        private static string CreateMarkupSource(ExtractedControlViewModel viewModel, string @namespace, string className,
            bool codeBehindNeeded)
        {
            var imports = string.Join("\n", viewModel.Imports);
            // Example: namespace App.Controls and class MyControl give "@baseType
            // App.Controls.MyControl".
            var codeBehindDirective = codeBehindNeeded ? $"@baseType {@namespace}.{className}\n" : "";

            var selectedText = viewModel.SelectionSpan.GetCurrentText();
            var currentSpan = viewModel.SelectionSpan.GetCurrentSpan();

            // The span start is the offset that ReplaceRanges uses to map the property ranges into
            // the selected text.
            var controlHtml = ReplaceRanges(selectedText, currentSpan.Start, viewModel.NewPropertyInfos.ToList());
            // Layout: the @viewModel line, an optional @baseType line, an empty line, the @import
            // lines joined by "\n", then the markup with bindings replaced.
            return $"@viewModel {viewModel.ViewModel} \r\n{codeBehindDirective}\r\n{imports}\r\n{controlHtml}\r\n";
        }

        /// <summary>
        /// Creates the source for the new C# file, containing source of new control.
        /// </summary>
        private static string CreateCodeBehindSource(ExtractedControlViewModel viewModel, string @namespace, string className)
        {
            // Each property becomes a CLR wrapper over GetValue and SetValue plus a static
            // DotvvmProperty registered with the type's default value.
            var controlProperties = viewModel.NewPropertyInfos.Select(pi => $@"public {pi.BindingResultTypeName} {pi.Name}
        {{
            get {{ return ({pi.BindingResultTypeName})GetValue({pi.Name}Property); }}
            set {{ SetValue({pi.Name}Property, value); }}
        }}
        public static readonly DotvvmProperty {pi.Name}Property
            = DotvvmProperty.Register<{pi.BindingResultTypeName}, {className}>(c => c.{pi.Name}, default({pi.BindingResultTypeName}));").ToList();
            var properties = string.Join("\n\n", controlProperties);

            return $@"
using System;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Binding;
using DotVVM.Framework;

namespace {@namespace}
{{
    public class {className} : DotvvmMarkupControl
    {{
        {properties}
    }}
}}
";
        }

        private string GetCouldNotRegisterMessage(string reason)
        {
            // The message ends by asking the user to register the control manually, which is why
            // registration failures are shown as warnings.
            return $"New control could not be registered in your startup class,\r\nbecause {reason}.\r\n" +
                    $"You have to register the control yourself in DotVVM startup configuration.";
        }

        /// <summary>
        /// Controls is null when CommonRoot is null, which happens only if the start control has no
        /// containing node.
        /// </summary>
        private class ControlSelectionInfo
        {
            public List<DesignTimeControl> Controls { get; set; }

            public DesignTimeContentNode CommonRoot { get; set; }
        }

        /// <summary>
        /// Equality and hashing use the same three values: name, original markup expression and
        /// type display name.
        /// </summary>
        private class ExtractedPropertyComparer : IEqualityComparer<ExtractedPropertyInfo>
        {
            public bool Equals(ExtractedPropertyInfo x, ExtractedPropertyInfo y)
            {
                return string.Equals(x.Name, y.Name) && string.Equals(x.OriginalMarkupExpression, y.OriginalMarkupExpression) &&
                    string.Equals(x.Type?.ToDisplayString(), y.Type?.ToDisplayString());
            }

            public int GetHashCode(ExtractedPropertyInfo obj)
            {
                unchecked
                {
                    var hashCode = 552025263;
                    // obj?. makes the hash tolerate a null entry; a null string contributes zero
                    // through the default string comparer.
                    hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(obj?.Type?.ToDisplayString());
                    hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(obj?.Name);
                    hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(obj?.OriginalMarkupExpression);
                    return hashCode;
                }
            }
        }
    }
}
