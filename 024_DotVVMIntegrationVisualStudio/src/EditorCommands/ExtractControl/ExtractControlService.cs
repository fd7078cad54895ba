/*
 * Implements an "extract control" editor command in two phases that share state only through an
 * ExtractedControlViewModel. CreateViewModelFromSelection reads the design-time tree of the open
 * dothtml document and widens the selection to whole controls. It then gathers directory, prefix,
 * import, view model and property suggestions, or reports the problem and returns null.
 * PerformDocumentsChanges takes that view model and writes a .dotcontrol file, plus a C#
 * code-behind when properties exist. It then replaces the selected markup with a tag for the new
 * control and inserts an AddMarkupControl call into the project's IDotvvmStartup.Configure
 * implementation. The view model's tracking span keeps the selection valid between the two phases.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Text;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Exceptions;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    /// <summary>
    /// Exported through MEF so the command handlers can import one instance. The two finders and
    /// the path resolver provider are created per instance, and the other dependencies come from
    /// the importing constructor.
    /// </summary>
    [Export]
    public class ExtractControlService
    {
        private readonly IDothtmlCompletionContextProvider contextProvider;
        /// <summary>
        /// Finds the lowest control that contains both ends of the selection.
        /// </summary>
        private readonly LowestCommonControlFinder lowestCommonControlFinder = new LowestCommonControlFinder();
        /// <summary>
        /// Finds the innermost data context shared by the selected controls.
        /// </summary>
        private readonly LowestCommonDataContextFinder lowestCommonDataContextFinder = new LowestCommonDataContextFinder();
        private readonly IProjectSystemService projectSystemService;
        private readonly IInvisibleEditorProvider invisibleEditorProvider;
        private readonly IReportingService reportingService;
        /// <summary>
        /// Creates a path resolver for a given application physical path, mapping between physical
        /// file paths and web paths.
        /// </summary>
        private readonly IFilePathResolverProvider filePathResolverProvider = new FilePathResolverProvider();
        private readonly Workspace workspace;

        /// <summary>
        /// The workspace is imported under the VisualStudioWorkspace contract and is stored as a
        /// plain Roslyn Workspace.
        /// </summary>
        [ImportingConstructor]
        public ExtractControlService(
            IDothtmlCompletionContextProvider contextProvider,
            IProjectSystemService projectSystemService,
            IInvisibleEditorProvider invisibleEditorProvider,
            IReportingService reportingService,
            [Import(typeof(Microsoft.VisualStudio.LanguageServices.VisualStudioWorkspace))]
            Workspace workspace)
        {
            this.contextProvider = contextProvider;
            this.projectSystemService = projectSystemService;
            this.invisibleEditorProvider = invisibleEditorProvider;
            this.reportingService = reportingService;
            this.workspace = workspace;
        }

        /// <summary>
        /// Returns null after reporting every failure. Selection problems are reported as info, a
        /// tree that could not be resolved as an error, and any other exception as an error that
        /// includes its message.
        /// </summary>
        public ExtractedControlViewModel CreateViewModelFromSelection(ITextView textView)
        {
            var selection = textView.Selection;
            var snapshot = textView.TextSnapshot;
            var dotvvmContext = contextProvider.GetContext(textView);

            try
            {
                return CreateViewModelFromSelectionCore(selection, snapshot, dotvvmContext);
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
                reportingService.ReportError("Extract control",
                    $"Error occured while trying gether info for extract control dialog: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Resolves the selection to a set of sibling controls, moves the editor selection to cover
        /// them fully, and collects every suggestion the dialog needs.
        /// </summary>
        private ExtractedControlViewModel CreateViewModelFromSelectionCore(ITextSelection textSelection,
            ITextSnapshot textSnapshot, DothtmlEditorContext dotvvmContext)
        {
            var pathResolver = filePathResolverProvider.Create(dotvvmContext.Configuration.ApplicationPhysicalPath);
            // Covers the whole selection from its first to its last position as one span.
            var selectionSpan = Span.FromBounds(textSelection.Start.Position, textSelection.End.Position);
            var root = EnsureDesignTimeTree(dotvvmContext);
            var startControl = root.FindControl(selectionSpan.Start);
            // Span ends are exclusive, so the last selected character is End - 1. For a
            // zero-length selection both lookups use Start. Example: a selection of 10..20 looks
            // up controls at 10 and 19.
            var endPosition = selectionSpan.Length >= 1 ? selectionSpan.End - 1 : selectionSpan.Start;
            var endControl = root.FindControl(endPosition);

            // A position that resolves to the tree root itself lies in no control, so the
            // selection is rejected before the casts below.
            EnsureSelectionContainsControls(startControl, endControl);

            var commonRoot = lowestCommonControlFinder.Find(startControl.CastTo<DesignTimeControl>(),
                endControl.CastTo<DesignTimeControl>());
            // When both ends fall inside one control, or the selection starts in the start tag of
            // the control the finder returns, that control is the selected one. Its parent becomes
            // the root instead, so that the control counts as a selected child rather than as the
            // container.
            if (commonRoot == startControl && (startControl == endControl || selectionSpan.Start < startControl.DothtmlNode.EndPosition))
            {
                commonRoot = ((DesignTimeTreeNode)startControl).Parent.CastTo<DesignTimeContentNode>();
            }

            // The selected controls are the children of the common root that overlap the original
            // selection.
            var selectedControls = EnsureSelectedControls(selectionSpan, commonRoot);
            // A partly selected element is taken whole: its end is the end of its closing tag when
            // it has one. Example: selecting only the start tag of a div whose closing tag ends at
            // 250 moves the united end to 250.
            int unitedSelectionEndPosition = selectedControls.Max(n =>
                n.DothtmlNode.As<DothtmlElementNode>()?.CorrespondingEndTag == null
                    ? n.DothtmlNode.EndPosition
                    : n.DothtmlNode.As<DothtmlElementNode>().CorrespondingEndTag.EndPosition);
            int unitedSelectionStartPosition = selectedControls.Min(n => n.DothtmlNode.StartPosition);
            var unitedSelection = Span.FromBounds(unitedSelectionStartPosition, unitedSelectionEndPosition);
            var unitedSelectionSnapshot = new SnapshotSpan(textSnapshot, unitedSelection);
            // The editor selection is widened so it shows exactly the markup that will be
            // extracted; false keeps it non-reversed.
            textSelection.Select(unitedSelectionSnapshot, false);

            // Suggests the web directory of each dothtml file in the project, dropping blanks and
            // duplicates. The first suggestion becomes the default DirectoryPath, or null when
            // there are none.
            var directoryPathSugestions = projectSystemService
                .GetDotvvmFileFullPaths()
                .Select(pathResolver.GetDirectoryWebPath)
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Distinct()
                .ToList();
            // Tag prefixes already registered in the configuration, deduplicated; the first
            // becomes the default Prefix.
            var prefixSugestions = dotvvmContext.Configuration.Markup.Controls
                .Select(c => c.TagPrefix)
                .Distinct()
                .ToList();

            var viewModelType = GetInnerDataContext(commonRoot, selectedControls);

            // Keeps only bindings whose whole node span lies inside the united selection. The
            // query is deferred, so it runs again for the imports and for the properties.
            var bindings = dotvvmContext.DesignTimeTree.Bindings
                .Where(b => unitedSelection.Contains(b.DothtmlNode.ToSpan()));
            // Collects the namespace imports visible to those bindings, removing duplicates before
            // each is turned into an @import directive.
            var importSugestions = bindings
                .Where(b => b.DataContextTypeStack != null)
                .SelectMany(b => b.DataContextTypeStack?.NamespaceImports)
                .Distinct()
                .Select(CreateImport)
                .ToList();

            // Each binding can yield zero or more properties. The provider receives the common
            // root so it can judge each binding relative to it.
            var propertiesProvider = new ExtractedPropertyProvider(commonRoot);
            var newProperties = bindings
                .SelectMany(propertiesProvider.GetProperties);

            // The tracking span is EdgeInclusive, so text inserted at either edge before the
            // second phase is counted as part of the selection.
            return new ExtractedControlViewModel(this)
            {
                Name = "extractedControl",
                ViewModel = viewModelType,
                SelectionSpan = textSnapshot.CreateTrackingSpan(unitedSelection, SpanTrackingMode.EdgeInclusive),
                DirectoriePathSugestions = new ObservableCollection<string>(directoryPathSugestions),
                UsedPrefixSuggestions = new ObservableCollection<string>(prefixSugestions),
                Prefix = prefixSugestions.FirstOrDefault(),
                DirectoryPath = directoryPathSugestions.FirstOrDefault(),
                NewPropertyInfos = new ObservableCollection<NewPropertyInfo>(
                    newProperties.Select(p => new NewPropertyInfo
                    {
                        Name = p.Name,
                        BindingResultTypeName = p.Type.ToDisplayString(),
                        OriginalRange = p.OriginalRange,
                        Type = p.Type,
                        OriginalMarkupExpression = p.OriginalMarkupExpression
                    })),
                Imports = new ObservableCollection<string>(importSugestions)
            };
        }

        /// <summary>
        /// Returns the controls among the common root's children whose start node or closing tag
        /// overlaps the selection. Throws when there are none, or when they sit under setters of
        /// different properties.
        /// </summary>
        private static List<DesignTimeControl> EnsureSelectedControls(Span unitedSelection, DesignTimeContentNode common)
        {
            var selectedRoots = common.GetAllChildren().OfType<DesignTimeControl>()
                .Where(c => HasIntersection(c.DothtmlNode, unitedSelection) ||
                            HasIntersection(c.DothtmlNode.As<DothtmlElementNode>()?.CorrespondingEndTag,
                                unitedSelection))
                .ToList();

            if (!selectedRoots.Any())
            {
                throw new SelectionInvalidException("Selection is empty.");
            }

            // Only parents that are property setters are counted, grouped by property full name.
            // Two controls placed in two different properties give two groups and are rejected,
            // and setters with a null property form one group.
            if (selectedRoots.Select(c => c.Parent).OfType<DesignTimePropertySetter>().GroupBy(p => p.Property?.FullName).Count() > 1)
            {
                throw new SelectionInvalidException(
                    $"Selection cannot go across multiple properties.");
            }

            return selectedRoots;
        }

        private static void EnsureSelectionContainsControls(DesignTimeContentNode startControl,
            DesignTimeContentNode endControl)
        {
            // Either end resolving to the tree root means that end lies outside every control.
            if (startControl.Is<DesignTimeTreeRoot>() || endControl.Is<DesignTimeTreeRoot>())
            {
                throw new SelectionInvalidException("Selection does not start or end on DotvvmControl.");
            }
        }

        /// <summary>
        /// A null context, tree or root all raise ViewModelCreationFailedException with the error
        /// tagger's message, which is then reported as an error.
        /// </summary>
        private static DesignTimeTreeRoot EnsureDesignTimeTree(DothtmlEditorContext dotvvmContext)
        {
            var root = dotvvmContext?.DesignTimeTree?.Root;
            if (root == null)
            {
                throw new ViewModelCreationFailedException(ErrorTaggerLogic.TreeNotResolvedMessage);
            }

            return root;
        }

        /// <summary>
        /// True when the binding resolves any DotVVM keyword identifier other than _this and _page.
        /// </summary>
        private static bool HasScopeChangingKeywords(DesignTimeBinding b)
        {
            return b.ResolvedIdentifiers
                .Any(i => i.IsDotvvmKeyword && i.Symbol.Name != "_this" && i.Symbol.Name != "_page");
        }

        /// <summary>
        /// Span.OverlapsWith needs a shared non-empty part, so a zero-length selection overlaps no
        /// node and ends in the "Selection is empty." error. A null node, such as a missing closing
        /// tag, never overlaps.
        /// </summary>
        private static bool HasIntersection(DothtmlNode dothtmlNode, Span selectionSpan)
        {
            if (dothtmlNode == null) return false;
            var span = new Span(dothtmlNode.StartPosition, dothtmlNode.Length);
            return span.OverlapsWith(selectionSpan);
        }

        private string GetInnerDataContext(DesignTimeContentNode commonRoot,
            IEnumerable<DesignTimeContentNode> selectedControls)
        {
            var commonDataContext = commonRoot.DataContextTypeStack;
            var leafDataContexts = selectedControls
                .Select(sc => sc.DataContextTypeStack)
                .ToList();
            var innerDataContextStack = lowestCommonDataContextFinder.Find(leafDataContexts, commonDataContext);
            var innerDataContext = innerDataContextStack?.DataContextType;

            if (innerDataContext == null || innerDataContext.FullName == "?")
            {
                return "<%--DataContext could not be resolved --%>";
            }

            return $"{innerDataContext.FullName}, {innerDataContext.Assembly}";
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
        /// Copies the control text while swapping each property's original range for its new
        /// binding expression. The offset turns buffer positions into indexes in controlHtml. Only
        /// the info at the current index is compared, so ranges are matched in list order.
        /// </summary>
        private static string ReplaceRanges(string controlHtml, int offset,
            List<NewPropertyInfo> dotPropertiesInfos)
        {
            var appendText = new StringBuilder("", controlHtml.Length);
            int index = 0;
            for (int i = 0; i < controlHtml.Length; i++)
            {
                // ElementAtOrDefault returns null past the end of the list, so the text after the
                // last range is copied unchanged.
                var info = dotPropertiesInfos.ElementAtOrDefault(index);
                var range = info?.OriginalRange;

                if (range != null && (range.StartPosition - offset) == i)
                {
                    // Skips the rest of the range. Example: offset 100 and a range starting at 130
                    // with length 12 match at i = 30; i becomes 41 and the loop moves on to 42.
                    i += range.Length - 1;
                    appendText.Append(info.NewBindingExpression);
                    index++;
                }
                else
                {
                    appendText.Append(controlHtml[i]);
                }
            }

            return appendText.ToString();
        }

        /// <summary>
        /// Registration failures are only warnings because the control files and the source
        /// replacement are already done at that point. Any other exception is reported as an error.
        /// </summary>
        public void PerformDocumentsChanges(ExtractedControlViewModel viewModel)
        {
            try
            {
                PerformDocumentsChangesCore(viewModel);
            }
            catch (ControlRegistrationFailedException e)
            {
                reportingService.ReportWarning("Extract control", e.Message);
            }
            catch (Exception e)
            {
                reportingService.ReportError("Extract control",
                    $"Error occured while trying to create new control file: {e.Message}");
            }
        }

        /// <summary>
        /// The order matters. The markup file is built from the current selection text, so it must
        /// be written before that text is replaced with the new tag. Registration comes last so
        /// that its failure leaves the files and the replacement in place.
        /// </summary>
        private void PerformDocumentsChangesCore(ExtractedControlViewModel viewModel)
        {
            var dotvvmContext = GetDotvvmContextFromSelection(viewModel);
            var pathResolver = filePathResolverProvider.Create(dotvvmContext.Configuration.ApplicationPhysicalPath);

            CreateAndAddControlFilesToProject(viewModel, pathResolver);

            ReplaceControlInSourceFile(viewModel);

            RegisterControlInStartupClass(viewModel, dotvvmContext, pathResolver);
        }
        
        /// <summary>
        /// Returns the result type's full name when that type is not assignable to void, and the
        /// Command type name otherwise.
        /// </summary>
        private static string GetNewBindingTypeName(DesignTimeBinding binding)
        {
            var isCommand = !binding.ResultType.IsAssignableTo(typeof(void));
            return isCommand
                ? binding.ResultType.FullName
                : "DotVVM.Framework.Binding.Expressions.Command";
        }

        /// <summary>
        /// Walks from the IDotvvmStartup type to its Configure method, then to the single
        /// implementation in the project, its syntax and its first parameter. Each step throws
        /// ControlRegistrationFailedException when it cannot continue. It then inserts a
        /// registration such as config.Markup.AddMarkupControl("cc", "ExtractedControl", path).
        /// </summary>
        private void RegisterControlInStartupClass(ExtractedControlViewModel viewModel,
            DothtmlFileContext dotvvmContext, IFilePathResolver pathResolver)
        {
            var idotvvmStartupType = EnsureIDotvvmStartupTypeSymbol(dotvvmContext.ControlResolver);

            var configureMethodSymbol = EnsureInterfaceConfigureMethodSymbol(idotvvmStartupType);

            var configureMethodImplementation =
                EnsureConfigureMethodImplementationSymbolInProject(configureMethodSymbol,
                    dotvvmContext.RoslynSolution,
                    dotvvmContext.RoslynProject);

            var configureMethodDeclaration = EnsureConfigureMethodDeclarationSyntax(configureMethodImplementation);

            var configureMethodParameterName =
                EnsureConfigureMethodFirstParameterName(configureMethodImplementation, configureMethodDeclaration);

            // The registration call goes right after the last existing statement of Configure.
            // With no statements, it goes right after the opening brace of the body.
            int insertPosition = configureMethodDeclaration.Body.Statements.Count > 0
                ? configureMethodDeclaration.Body.Statements.Span.End
                : configureMethodDeclaration.Body.OpenBraceToken.Span.End;

            // Built from the same directory and name as the physical .dotcontrol path, so the
            // registration points at the file written earlier.
            var virtualPath = pathResolver.EnsureFileWebPath(viewModel.DirectoryPath, viewModel.Name, "dotcontrol");

            // Positions come from the Roslyn syntax tree and are applied to the editor buffer of
            // the same file path.
            using (var editor = invisibleEditorProvider.GetEditor(configureMethodDeclaration.SyntaxTree.FilePath))
            using (var edit = editor.TextBuffer.CreateEdit())
            {
                edit.Insert(insertPosition,
                    $"\r\n            {configureMethodParameterName}.Markup.AddMarkupControl(" +
                    $"\"{viewModel.Prefix}\"" +
                    $", \"{viewModel.Name.FirstCharToUpper()}\"" +
                    $", \"{virtualPath}\");");
                edit.Apply();
            }
        }

        /// <summary>
        /// Takes the parameter name from the declaration so the inserted call uses whatever the
        /// implementation named its configuration argument.
        /// </summary>
        private string EnsureConfigureMethodFirstParameterName(ISymbol configureImplementationSymbol,
            MethodDeclarationSyntax configureSyntax)
        {
            var parameterName = configureSyntax?.ParameterList?.Parameters.FirstOrDefault()?.Identifier.Text;
            if (parameterName == null)
            {
                throw new ControlRegistrationFailedException(GetCouldNotRegisterMessage(
                    $"could not get the name of {configureImplementationSymbol} function parameter."));
            }

            return parameterName;
        }

        /// <summary>
        /// Only the first declaring syntax reference is used, and it must be a method declaration.
        /// </summary>
        private MethodDeclarationSyntax EnsureConfigureMethodDeclarationSyntax(ISymbol configureImplementation)
        {
            var potentialFirstSyntax = configureImplementation.DeclaringSyntaxReferences.FirstOrDefault()
                .GetSyntax();

            return (potentialFirstSyntax as MethodDeclarationSyntax) ?? throw new ControlRegistrationFailedException(
                       GetCouldNotRegisterMessage($"{configureImplementation} body could not be located"));
        }

        /// <summary>
        /// The search is limited to the containing project, and exactly one implementation must
        /// exist. Zero or several implementations end the registration with an explanatory message.
        /// </summary>
        private ISymbol EnsureConfigureMethodImplementationSymbolInProject(
            IMethodSymbol configureMethodSymbol,
            Solution containingSolution,
            Project containingProject
        )
        {
            var task = SymbolFinder.FindImplementationsAsync(configureMethodSymbol,
                containingSolution,
                ImmutableHashSet.ToImmutableHashSet(new[] {containingProject}));
            // Blocks the calling thread until the search completes. A failure surfaces as an
            // AggregateException, which the general catch reports as an error.
            task.Wait();
            var configureImplementationSymbols = task.Result.ToList();
            switch (configureImplementationSymbols.Count)
            {
                case 0:
                    throw new ControlRegistrationFailedException(
                        GetCouldNotRegisterMessage("IDotvvmStartup.Configure implementation was not found in current project"));
                case 1:
                    return configureImplementationSymbols.First();
                default:
                    throw new ControlRegistrationFailedException(
                        GetCouldNotRegisterMessage("there are multiple implementations of IDotvvmStartup.Configure in current project"));
            }
        }

        /// <summary>
        /// Looks up the public instance member named Configure on the interface symbol.
        /// </summary>
        private IMethodSymbol EnsureInterfaceConfigureMethodSymbol(ITypeSymbol typeSymbol)
        {
            var configureMethodSymbol = typeSymbol.GetMember<IMethodSymbol>("Configure", BindingFlags.Instance | BindingFlags.Public);
            
            return configureMethodSymbol
                   ?? throw new ControlRegistrationFailedException(
                       GetCouldNotRegisterMessage("IDotvvmStartup.Configure was not found in the solution"));
        }

        /// <summary>
        /// Resolves the IDotvvmStartup framework type to its Roslyn symbol through the control
        /// resolver's type finder.
        /// </summary>
        private ITypeSymbol EnsureIDotvvmStartupTypeSymbol(DesignTimeControlResolver controlResolver)
        {
            return controlResolver.TypeFinder.FindType(typeof(IDotvvmStartup))?.Symbol ?? throw new ControlRegistrationFailedException(
                       GetCouldNotRegisterMessage("IDotvvmStartup was not found in the solution"));
        }

        /// <summary>
        /// Replaces the selection with a self-closing tag that passes each property's original
        /// expression as an attribute binding. Example: prefix cc, name extractedControl and
        /// property Title with expression "value: Title" give &lt;cc:extractedControl
        /// Title="{value: Title}" /&gt;. With no properties the result is &lt;cc:extractedControl
        /// /&gt;.
        /// </summary>
        private static void ReplaceControlInSourceFile(ExtractedControlViewModel viewModel)
        {
            var attributes = viewModel.NewPropertyInfos.Select(p =>
                $"{p.Name}=\"{{{p.OriginalMarkupExpression}}}\" ").ToList();
            string replacer = $"<{viewModel.Prefix}:{viewModel.Name} {string.Join(" ", attributes)}/>";
            using (var edit = viewModel.SelectionSpan.TextBuffer.CreateEdit())
            {
                // The tracking span is mapped onto the current snapshot, so edits made since the
                // dialog opened are taken into account.
                edit.Replace(viewModel.SelectionSpan.GetCurrentSpan(), replacer);
                edit.Apply();
            }
        }

        /// <summary>
        /// Gets a fresh context from the selection's buffer instead of reusing the one used when
        /// the view model was created.
        /// </summary>
        private DothtmlFileContext GetDotvvmContextFromSelection(ExtractedControlViewModel viewModel)
        {
            var dothtmlBuffer = viewModel.SelectionSpan.TextBuffer.GetDothtmlBuffer();
            return contextProvider.GetContext(dothtmlBuffer);
        }
        
        /// <summary>
        /// The markup file is added to the project first, and the returned item's default namespace
        /// is used for the code-behind class. The class name is the control name with its first
        /// letter upper-cased. A code-behind is written only when properties were extracted.
        /// </summary>
        private void CreateAndAddControlFilesToProject(ExtractedControlViewModel viewModel,
            IFilePathResolver pathResolver)
        {
            var markupFilePath =
                pathResolver.EnsureFilePathPhysicalPath(viewModel.DirectoryPath, viewModel.Name, "dotcontrol");

            var directoryProjectServiceItem = projectSystemService.AddFileToCurrentProject(markupFilePath);

            var directoryNamespace = directoryProjectServiceItem.DefaultNamespace.Value;
            var directoryFullName = viewModel.Name.FirstCharToUpper();

            // Without properties, the markup control needs no code-behind class and gets no
            // @baseType directive.
            bool isCodeBehindNeeded = viewModel.NewPropertyInfos.Count > 0;

            if (isCodeBehindNeeded)
            {
                var codeBehindSource = CreateCodeBehindSource(viewModel, directoryNamespace, directoryFullName);
                var codeBehindFilePath =
                    pathResolver.EnsureFilePathPhysicalPath(viewModel.DirectoryPath, directoryFullName, "cs");

                projectSystemService.AddFileToCurrentProject(codeBehindFilePath);

                WriteSourceToFile(codeBehindSource, codeBehindFilePath);
            }

            var markupSource = CreateMarkupSource(viewModel, directoryNamespace, directoryFullName, isCodeBehindNeeded);

            WriteSourceToFile(markupSource, markupFilePath);
        }

        /// <summary>
        /// Inserts at position 0 through an editor buffer for the file, so any existing content
        /// ends up after the new source.
        /// </summary>
        private void WriteSourceToFile(string source, string fileName)
        {
            using (var editor = invisibleEditorProvider.GetEditor(fileName))
            using (var edit = editor.TextBuffer.CreateEdit())
            {
                edit.Insert(0, source);
                edit.Apply();
            }
        }

        private static string CreateMarkupSource(ExtractedControlViewModel viewModel, string @namespace,
            string className,
            bool codeBehindNeeded)
        {
            var importsDefinitionText = string.Join("\n", viewModel.Imports);

            var baseTypeImport = codeBehindNeeded ? $"@baseType {@namespace}.{className}\n" : "";

            var selectionText = viewModel.SelectionSpan.GetCurrentText();
            // The offset is the current start of the tracking span, so ranges given in buffer
            // positions line up with indexes in the selected text.
            var controlBody = ReplaceRanges(selectionText,
                viewModel.SelectionSpan.GetCurrentSpan().Start,
                viewModel.NewPropertyInfos.ToList());

            return
                $"@viewModel {viewModel.ViewModel} \r\n" +
                $"{baseTypeImport}\r\n" +
                $"{importsDefinitionText}\r\n" +
                $"{controlBody}\r\n";
        }

        private static string CreateCodeBehindSource(ExtractedControlViewModel viewModel, string @namespace,
            string className)
        {
            var propertyDefinitions = viewModel.NewPropertyInfos.Select(pi =>
                $"public {pi.BindingResultTypeName} {pi.Name}\r\n" +
                $"        {{\r\n" +
                $"            get {{ return ({pi.BindingResultTypeName})GetValue({pi.Name}Property); }}\r\n" +
                $"            set {{ SetValue({pi.Name}Property, value); }}\r\n" +
                $"        }}\r\n" +
                $"        public static readonly DotvvmProperty {pi.Name}Property\r\n" +
                $"            = DotvvmProperty.Register<{pi.BindingResultTypeName}, {className}>(c => c.{pi.Name}, default({pi.BindingResultTypeName}));");
            var propertiesDefinitionText = string.Join("\n\n", propertyDefinitions);

            return
                $"\r\n" +
                $"using System;\r\n" +
                $"using DotVVM.Framework.Controls;\r\n" +
                $"using DotVVM.Framework.Binding;\r\n" +
                $"using DotVVM.Framework;\r\n" +
                $"\r\n" +
                $"namespace {@namespace}\r\n" +
                $"{{\r\n" +
                $"    public class {className} : DotvvmMarkupControl\r\n" +
                $"    {{\r\n" +
                $"        {propertiesDefinitionText}\r\n" +
                $"    }}\r\n" +
                $"}}\r\n";
        }

        /// <summary>
        /// Tells the user why registration failed and that the control must be registered by hand.
        /// </summary>
        private string GetCouldNotRegisterMessage(string reason)
        {
            return $"New control could not be registered in your startup class,\r\n" +
                   $"because {reason}.\r\n" +
                   $"You have to register the control yourself in DotVVM startup configuration.";
        }
    }
}
