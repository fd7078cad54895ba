/*
 * Extracts selected DotHTML text into a RESX resource and replaces the text with a resource
 * binding. IsSelectionValidAsync checks the selection, and GetFilledViewModelAsync builds a
 * DashboardViewModel listing the project's RESX files. PerformDocumentsChangesAsync then takes
 * that model, appends the entry to the RESX file through an invisible editor, and rewrites the
 * markup. Each RESX file is paired with its designer class, found in the Roslyn workspace under a
 * namespace derived from its folders. The last RESX path used is saved through dialogsHelper and
 * preselected next time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    [Export]
    public class MoveToResourcesService
    {
        private readonly IDothtmlCompletionContextProvider contextProvider;
        private readonly IProjectSystemService projectSystemService;
        private readonly IInvisibleEditorProvider invisibleEditorProvider;
        private readonly Workspace workspace;
        private readonly IReportingService reportingService;
        private readonly IDialogsHelper dialogsHelper;

        [ImportingConstructor]
        public MoveToResourcesService(IDothtmlCompletionContextProvider contextProvider, IProjectSystemService projectSystemService,
            [Import(typeof(VisualStudioWorkspace))] Workspace workspace, IInvisibleEditorProvider invisibleEditorProvider, IReportingService reportingService,
            IDialogsHelper dialogsHelper)
        {
            this.contextProvider = contextProvider;
            this.projectSystemService = projectSystemService;
            this.invisibleEditorProvider = invisibleEditorProvider;
            this.workspace = workspace;
            this.reportingService = reportingService;
            this.dialogsHelper = dialogsHelper;
        }

        /// <summary>
        /// Returns true only when an extractable span of nonzero length exists; a span of only
        /// whitespace passes here but is refused later by EnsureSelectionSpanAsync.
        /// </summary>
        public async Task<bool> IsSelectionValidAsync(ITextView textView)
        {
            try
            {
                if (textView == null)
                {
                    return false;
                }

                var span = await GetSnapshotSpanUnsafeAsync(textView);

                if (span != null && span.Value.Length > 0)
                {
                    return true;
                }

                return false;
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException raised while getting the context or the selection
                // yields false instead of propagating.
                return false;
            }
        }

        public async Task<DashboardViewModel> GetFilledViewModelAsync(ITextView textView)
        {
            // After showing an info message, this throws InvalidOperationException when the
            // selection is empty or only whitespace.
            var ensuredSpan = await EnsureSelectionSpanAsync(textView, true);
            // Selecting the span shows exactly what will be extracted, which matters when a bare
            // caret was widened to a whole text node.
            textView.Selection.Select(ensuredSpan, false);

            var resFiles = await GetAllResxFilesAsync();

            // The placeholder entries have an empty FullPath, which PerformDocumentsChangesAsync
            // rejects, so nothing can be extracted into them.
            if (!resFiles.Any())
                resFiles = new[] { new ResourceFileViewModel { DisplayName = "No resource files found", FullPath = "" } };
            else
            {
                resFiles = resFiles.Prepend(new ResourceFileViewModel { DisplayName = "Select resource file", FullPath = "" })
                    .ToArray();
            }

            // Keeps only letters and digits for the suggested key: "Hello, world!" becomes
            // "Helloworld". The property setter in the initializer then validates it.
            var resourceKeyName = new string(ensuredSpan.GetText().Where(char.IsLetterOrDigit).ToArray());

            // EdgeInclusive lets the span grow with edits at its edges, so rewriting the value
            // through the view model keeps the new text covered.
            return new DashboardViewModel(textView.TextBuffer.CurrentSnapshot.CreateTrackingSpan(ensuredSpan, SpanTrackingMode.EdgeInclusive), textView)
            {
                AllResourceFiles = resFiles,
                ResourceKeyName = resourceKeyName,
                SelectedResourceFile = GetLastSelectedResourceFile(resFiles)
            };
        }

        /// <summary>
        /// With no saved path this returns the first entry, which is a placeholder; a saved path
        /// that is no longer in the list gives null. Paths compare case-insensitively.
        /// </summary>
        private ResourceFileViewModel GetLastSelectedResourceFile(ResourceFileViewModel[] resourceFiles)
        {
            var lastSelectedFile = dialogsHelper.GetDialogValue(DialogsGuid.ExtractResourceLastFile);
            if (lastSelectedFile == null)
                return resourceFiles.FirstOrDefault();

            var viewModel = resourceFiles.FirstOrDefault(f => f.FullPath.Equals(lastSelectedFile, StringComparison.OrdinalIgnoreCase));
            return viewModel;
        }

        public async Task PerformDocumentsChangesAsync(DashboardViewModel viewModel)
        {
            // Rejects placeholder entries and RESX files whose designer class was not resolved,
            // because the binding needs that class's name and namespace.
            if (string.IsNullOrEmpty(viewModel.SelectedResourceFile.FullPath) || viewModel.SelectedResourceFile.TypeSymbol == null)
            {
                reportingService.ReportError("DotVVM: Extract text to resource file",
                    "Cannot perform extraction, designer class for selected resource file was not found." +
                    "\nPlease open the RESX file and make sure that the Access Modifier is set to Public.");
                return;
            }

            // Saved before any edit, so the next dialog preselects this file.
            dialogsHelper.UpdateDialogValue(DialogsGuid.ExtractResourceLastFile, viewModel.SelectedResourceFile.FullPath);

            // The RESX file is written first; if that throws, the error is reported and rethrown,
            // and the markup is left unchanged.
            AddResourceEntry(viewModel.SelectedResourceFile.FullPath, viewModel.ResourceKeyName, viewModel.ResourceValue, "");

            var buffer = viewModel.ValueSpan.TextBuffer;
            // Reads the tracking span against the current snapshot, so edits made through
            // ResourceValue are included.
            var selectionSpan = viewModel.ValueSpan.GetCurrentSpan().Span;

            var context = await contextProvider.GetContextAsync(buffer);
            var resourceBinding = await GetNewResourceBindingAsync(context,
                selectionSpan.Start,
                viewModel.SelectedResourceFile.TypeSymbol.CastTo<INamedTypeSymbol>().ContainingNamespace.ToDisplayString(),
                viewModel.SelectedResourceFile.TypeSymbol.Name,
                viewModel.ResourceKeyName);

            buffer.Replace(selectionSpan, resourceBinding);
        }

        private async Task<SnapshotSpan> EnsureSelectionSpanAsync(ITextView textView, bool reportError)
        {
            var span = await GetSnapshotSpanUnsafeAsync(textView);

            // A selection of only whitespace counts as empty here.
            if (span == null || string.IsNullOrWhiteSpace(span.Value.GetText()))
            {
                if (reportError)
                {
                    reportingService.ReportInfo("DotVVM: Extract text to resource file", "Selection is empty.");
                }
                throw new InvalidOperationException("Selection is empty.");
            }

            return span.Value;
        }

        /// <summary>
        /// Returns null whenever GetSelection rejects the selection; exceptions from the context
        /// provider propagate to the caller.
        /// </summary>
        private async Task<SnapshotSpan?> GetSnapshotSpanUnsafeAsync(ITextView textView)
        {
            var context = await contextProvider.GetContextAsync(textView);
            return GetSelection(textView, context);
        }

        /// <summary>
        /// Looks up the designer classes one file at a time; TypeSymbol stays null where none was
        /// found. DisplayName removes the project's FullPath text from the file path: if that were
        /// C:\App\, then C:\App\Res\Texts.resx would show as Res\Texts.resx.
        /// </summary>
        private async Task<ResourceFileViewModel[]> GetAllResxFilesAsync()
        {
            var paths = await projectSystemService.GetAllCurentProjectResxFilesAsync();
            var result = new List<ResourceFileViewModel>();
            foreach (var item in paths)
            {
                var resFileTypeSymbol = await FindResourceClassAsync(item.FullPath, item.ParentProject.FullName, item.ParentProject.GlobalNamespace);
                result.Add(new ResourceFileViewModel
                {
                    FileName = item.Name,
                    DisplayName = item.FullPath.Replace(item.ParentProject.FullPath, ""),
                    FullPath = item.FullPath,
                    TypeSymbol = resFileTypeSymbol
                });
            }

            return result.ToArray();
        }

        private async Task<string> GetNewResourceBindingAsync(DothtmlFileContext context, int selectionSpanStart,
            string resourceNamespace, string resourceClass, string resourceKey)
        {
            // Outside any attribute the binding lands in element content and gets double braces;
            // inside an attribute value it gets single braces.
            var isdoubleQuoted = !context.SyntaxTree.GetNodeHierarchy(selectionSpanStart).OfType<DothtmlAttributeNode>().Any();

            var root = await context.DesignTimeTree.GetRootAsync();

            // could be originally added, imported namespace or local declared namespace in element tag
            var nsImport = context.Configuration.Markup.ImportedNamespaces
                .Concat(root.FindControl(selectionSpanStart).DataContextTypeStack?.NamespaceImports ?? Enumerable.Empty<NamespaceImport>())
                .ToArray()
                .FirstOrDefault(n => n.Namespace == resourceNamespace);

            // Configuration imports come before the data-context imports of the control at the
            // selection, so the first match wins. When nothing matches, the default result has a
            // null Namespace and the full namespace is written. A matching import without an alias
            // gives an empty alias, so only the class name is used.
            var resourceAlias = nsImport.Namespace == null ? resourceNamespace : nsImport.Alias;
            var resourceFullName = string.IsNullOrEmpty(resourceAlias) ? "" : $"{resourceAlias}.";

            var startBraces = isdoubleQuoted ? "{{" : "{";
            var endBraces = isdoubleQuoted ? "}}" : "}";
            // Example: namespace App.Resources with no import, class Texts and key Hello in
            // element text give {{resource: App.Resources.Texts.Hello}}; with an import aliased
            // res, inside an attribute they give {resource: res.Texts.Hello}.
            return $"{startBraces}resource: {resourceFullName}{resourceClass}.{resourceKey}{endBraces}";
        }

        /// <summary>
        /// Opens the RESX through an invisible editor, parses the whole text as XML and appends
        /// under the root a data element with xml:space="preserve", a value and a comment. It then
        /// writes the whole document back in one replace. No existing entry is looked up, so a
        /// repeated key adds a second data element.
        /// </summary>
        public void AddResourceEntry(string fileName, string key, string value, string comment)
        {
            try
            {
                using (var editor = invisibleEditorProvider.GetEditor(fileName, true, false))
                {
                    var xdoc = System.Xml.Linq.XDocument.Parse(editor.TextBuffer.CurrentSnapshot.GetText());
                    var xEntry = new System.Xml.Linq.XElement("data",
                        new System.Xml.Linq.XAttribute("name", key),
                        new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xml.GetName("space"), "preserve"),
                        new System.Xml.Linq.XElement("value", value),
                        new System.Xml.Linq.XElement("comment", comment)
                    );
                    xdoc.Root.Add(xEntry);

                    editor.TextBuffer.Replace(new Span(0, editor.TextBuffer.CurrentSnapshot.Length), xdoc.ToString());
                }
            }
            catch (Exception e)
            {
                // Reported to the user, then rethrown so PerformDocumentsChangesAsync stops before
                // editing the markup.
                reportingService.ReportError("DotVVM: Extract text to resource file", "There was en error adding entry to resource file: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds the designer class name from the file's folders under the project directory.
        /// Example: project C:\App\App.csproj with namespace App and file
        /// C:\App\Resources\Lang\Texts.resx give App.Resources.Lang.Texts. Returns null when no
        /// workspace project has exactly this file path, or when the compilation lacks the type.
        /// </summary>
        private async Task<ITypeSymbol> FindResourceClassAsync(string fileFullPath, string projectFullPath, string projectNamespace)
        {
            var fileName = Path.GetFileNameWithoutExtension(fileFullPath);

            var project = workspace.CurrentSolution.Projects.FirstOrDefault(p => p.FilePath == projectFullPath);
            if (project == null)
            {
                return null;
            }

            var projectDirectory = Path.GetDirectoryName(projectFullPath);
            string resourceNamespace;

            if (projectDirectory == Path.GetDirectoryName(fileFullPath))
            {
                resourceNamespace = projectNamespace;
            }
            else
            {
                var folderNamespace = "";

                // Walks up from the file's folder, prepending each folder name, until it reaches
                // the project folder. If the file lies outside the project, it stops at the drive
                // root, where GetDirectoryName returns null.
                for (var currentDirParent = Path.GetDirectoryName(fileFullPath);
                currentDirParent != projectDirectory && !string.IsNullOrWhiteSpace(currentDirParent);
                currentDirParent = Path.GetDirectoryName(currentDirParent))
                {
                    if (folderNamespace.Length > 0)
                    {
                        folderNamespace = "." + folderNamespace;
                    }

                    folderNamespace = Path.GetFileName(currentDirParent) + folderNamespace;
                }
                resourceNamespace = projectNamespace + "." + folderNamespace;
            }

            var resourceClassSymbol = (await project.GetCompilationAsync()).GetTypeByMetadataName(resourceNamespace + "." + fileName);
            return resourceClassSymbol;
        }

        private SnapshotSpan? GetSelection(ITextView textView, DothtmlEditorContext context)
        {
            // Text inside a binding or directive is never offered for extraction.
            if (context.GetCurrentBinding() != null || context.GetCurrentDirective() != null)
                return null;

            var selectedSpan = textView.Selection.SelectedSpans.FirstOrDefault();
            // With just a caret, a name, value-text or literal node under it is taken whole.
            // Otherwise the empty selection falls through, and callers reject it by its length.
            if (selectedSpan.Length == 0)
            {
                // whole text node?
                var caretNode = context.CurrentNode;
                if (caretNode is DothtmlNameNode || caretNode is DothtmlValueTextNode || caretNode is DothtmlLiteralNode)
                {
                    return new SnapshotSpan(textView.TextSnapshot, caretNode.GetCoreSpan());
                }
            }

            // Non-text nodes are filtered out before the order check, so only the text nodes the
            // selection touches are compared.
            var selectedNodes = context.SyntaxTree.EnumerateNodes()
                .Where(IsTextNode)
                .Where(n => n.GetCoreSpan().IntersectsWith(selectedSpan.Span))
                .ToArray();

            if (AreContinuous(selectedNodes))
            {
                return selectedSpan;
            }

            return null;
        }

        /// <summary>
        /// Passes when each node starts at or after the previous node's end; the initial -1 exempts
        /// the first node. Gaps are allowed and an empty sequence passes. Example: spans 0–5 then
        /// 5–9 pass, while 0–5 then 3–9 fail.
        /// </summary>
        private bool AreContinuous(IEnumerable<DothtmlNode> nodes)
        {
            int? last = -1;
            foreach (var node in nodes)
            {
                if (last >= 0 && last > node.StartPosition) return false;
                last = node.EndPosition;
            }
            return true;
        }

        private bool IsTextNode(DothtmlNode node)
        {
            // A node with no tokens also counts as text, because All is true for an empty
            // sequence.
            return node.Tokens.All(t => t.Type == Framework.Compilation.Parser.Dothtml.Tokenizer.DothtmlTokenType.Text || t.Type == Framework.Compilation.Parser.Dothtml.Tokenizer.DothtmlTokenType.WhiteSpace);
        }

        private class ActivityToken
        {
            public bool HasFocus { get; set; }
            public bool IsVisible { get; set; }
        }
    }
}
