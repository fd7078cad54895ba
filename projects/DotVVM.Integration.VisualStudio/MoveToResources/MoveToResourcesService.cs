/*
 * Runs the command that extracts selected markup text into a resource file. It checks whether the
 * current selection can be extracted, builds a DashboardViewModel that lists the project's RESX
 * files, then writes the key and value into the chosen RESX file and swaps the selected markup for
 * a resource binding. IsSelectionValidAsync and GetFilledViewModelAsync both rely on GetSelection,
 * which accepts only plain text outside bindings and directives. PerformDocumentsChangesAsync
 * expects a view model from GetFilledViewModelAsync. It saves the RESX entry first, because the
 * key that AddResourceEntry returns may differ from the one requested, and only then rewrites the
 * markup. The last chosen file is remembered between runs through IDialogsHelper.
 */
using System;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using EnvDTE;
using EnvDTE80;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.VSShared.EditorFeatures.MoveToResources;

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

        /// <summary>
        /// Matches names ending in a culture segment before ".resx", such as "Texts.de.resx" or
        /// "Texts.cs-CZ.resx". Case is ignored, so any two letters qualify.
        /// </summary>
        private static readonly Regex languageSpecificResxRegex = new Regex(@"^.*\.[a-z]{2}(-[A-Z]{2,3})?\.resx$", RegexOptions.IgnoreCase);

        [ImportingConstructor]
        public MoveToResourcesService(IDothtmlCompletionContextProvider contextProvider,
                                      IProjectSystemService projectSystemService,
                                      [Import(typeof(Microsoft.VisualStudio.LanguageServices.VisualStudioWorkspace))] Workspace workspace,
                                      IInvisibleEditorProvider invisibleEditorProvider,
                                      IReportingService reportingService,
                                      IDialogsHelper dialogsHelper)
        {
            this.contextProvider = contextProvider;
            this.projectSystemService = projectSystemService;
            this.invisibleEditorProvider = invisibleEditorProvider;
            this.workspace = workspace;
            this.reportingService = reportingService;
            this.dialogsHelper = dialogsHelper;
        }

        public async Task<bool> IsSelectionValidAsync(ITextView textView)
        {
            try
            {
                if (textView == null) return false;

                var span = await GetSnapshotSpanUnsafeAsync(textView);
                // A zero-length span counts as invalid. This happens when the caret rests on text
                // that fits no node and no text is selected.
                if (span != null && span?.Length > 0)
                {
                    return true;
                }
                return false;
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException while reading the context or the selection disables
                // the command instead of propagating.
                return false;
            }
        }

        public async Task<DashboardViewModel> GetFilledViewModelAsync(ITextView textView)
        {
            // This throws InvalidOperationException, after telling the user, when the selection is
            // missing or holds only whitespace.
            var span = await EnsureSelectionSpanAsync(textView);
            textView.Selection.Select(span, false);

            var resourceFiles = await GetAllResxFilesAsync();
            if (!resourceFiles.Any())
            {
                // An entry with an empty FullPath is a placeholder only;
                // PerformDocumentsChangesAsync refuses any file whose FullPath is empty.
                resourceFiles = new[] {
                    new ResourceFileViewModel {
                        DisplayName = "No resource files found",
                        FullPath = ""
                    }
                };
            }
            else
            {
                // With a placeholder first, the dialog starts on "Select resource file" unless the
                // remembered file is found in the list.
                resourceFiles = new[] {
                    new ResourceFileViewModel {
                        DisplayName = "Select resource file",
                        FullPath = ""
                    }
                }.Concat(resourceFiles).ToArray();
            }

            // The suggested key keeps only letters and digits of the selection, e.g. "Hello,
            // world!" becomes "Helloworld". Setting it through the initializer runs the key
            // validation at once.
            return new DashboardViewModel(
                textView.TextBuffer.CurrentSnapshot.CreateTrackingSpan(span, SpanTrackingMode.EdgeInclusive),
                textView
            )
            {
                AllResourceFiles = resourceFiles,
                ResourceKeyName = new String(span.GetText().Where(c => Char.IsLetterOrDigit(c)).ToArray()),
                SelectedResourceFile = GetLastSelectedResourceFile(resourceFiles)
            };
        }

        /// <summary>
        /// The file is matched to the stored path ignoring case. When there is no stored value or
        /// no match, the first entry is used, which is the placeholder.
        /// </summary>
        private ResourceFileViewModel GetLastSelectedResourceFile(ResourceFileViewModel[] resourceFiles)
        {
            var lastSelectedFile = dialogsHelper.GetDialogValue(DialogsGuid.ExtractResourceLastFile);
            if (lastSelectedFile is null)
            {
                return resourceFiles.FirstOrDefault();
            }
            else
            {
                return resourceFiles.FirstOrDefault(f => f.FullPath.Equals(lastSelectedFile, StringComparison.OrdinalIgnoreCase))
                    ?? resourceFiles.FirstOrDefault();
            }
        }

        public async Task<bool> PerformDocumentsChangesAsync(DashboardViewModel viewModel)
        {
            // A missing TypeSymbol means FindResourceClassAsync found no generated class, so the
            // binding would have no class to name.
            if (String.IsNullOrEmpty(viewModel.SelectedResourceFile.FullPath) || viewModel.SelectedResourceFile.TypeSymbol is null)
            {
                reportingService.ReportError("DotVVM: Extract text to resource file", "Cannot extract the resource! The designer class for selected resource file was not found.\nPlease open the RESX file and make sure that the Access Modifier field is set to Public.");
                return false;
            }

            // The choice is stored before the entry is written, so it is kept even if
            // AddResourceEntry throws.
            dialogsHelper.UpdateDialogValue(DialogsGuid.ExtractResourceLastFile, viewModel.SelectedResourceFile.FullPath);
            // HasErrors is passed through so that AddResourceEntry refuses to write while the
            // dialog shows validation errors. The returned key may carry a "_n" suffix, or may be
            // an existing key after a merge.
            string resourceKey = AddResourceEntry(viewModel.SelectedResourceFile.FullPath, viewModel.ResourceKeyName, viewModel.ResourceValue, "", viewModel.HasErrors);
            var buffer = viewModel.ValueSpan.TextBuffer;
            // The span is read only now, after the dialog's edits have been written into the
            // buffer through ResourceValue.
            var selectionSpan = viewModel.ValueSpan.GetCurrentSpan().Span;

            var context = await contextProvider.GetContextAsync(buffer);

            var newResBinding = await GetNewResourceBindingAsync(
                context,
                selectionSpan.Start,
                viewModel.SelectedResourceFile.TypeSymbol.CastTo<INamedTypeSymbol>().ContainingNamespace.ToDisplayString(),
                viewModel.SelectedResourceFile.TypeSymbol.Name,
                resourceKey
            );

            // The whole tracked span, including any whitespace around the trimmed value, is
            // replaced by the binding text.
            buffer.Replace(selectionSpan, newResBinding);
            return true;
        }

        private async Task<SnapshotSpan> EnsureSelectionSpanAsync(ITextView textView, bool reportError = true)
        {
            var span = await GetSnapshotSpanUnsafeAsync(textView);
            if (span == null || String.IsNullOrWhiteSpace(span.Value.GetText()))
            {
                if (reportError) reportingService.ReportInfo("DotVVM: Extract text to resource file", "The selection is empty!");
                throw new InvalidOperationException("Selection is empty.");
            }
            return span.Value;
        }

        private async Task<SnapshotSpan?> GetSnapshotSpanUnsafeAsync(ITextView textView)
        {
            var context = await contextProvider.GetContextAsync(textView);
            return GetSelection(textView, context);
        }

        /// <summary>
        /// Culture-specific copies are dropped first, so only neutral RESX files, or culture files
        /// with no neutral partner, are listed.
        /// </summary>
        private async Task<ResourceFileViewModel[]> GetAllResxFilesAsync()
        {
            var files = (await projectSystemService.GetAllCurentProjectResxFilesAsync()).ToList();
            FilterOutLanguageSpecificResxFiles(files);

            var result = new List<ResourceFileViewModel>();
            foreach (var resx in files)
            {
                var project = await projectSystemService.GetProjectInfoByGuidId(resx.ParentProjectId);
                // The resolved class may be null; such a file is still listed but fails in
                // PerformDocumentsChangesAsync.
                var typeInfo = await FindResourceClassAsync(resx.Name, resx.FullPath, project.FullName);

                result.Add(new ResourceFileViewModel
                {
                    FileName = resx.Name,
                    DisplayName = resx.FullPath.Replace(project.FullName, ""),
                    FullPath = resx.FullPath,
                    TypeSymbol = typeInfo
                });
            }

            return result.ToArray();
        }

        private void FilterOutLanguageSpecificResxFiles(List<ProjectItemInfo> files)
        {
            // The loop runs over a copy made by ToList, so removing items from files inside it is
            // allowed.
            foreach (var file in files.Where(f => languageSpecificResxRegex.IsMatch(f.Name)).ToList())
            {
                var parts = file.Name.Split('.');
                // The second-to-last dot segment is dropped. For example, "Texts.cs-CZ.resx"
                // splits into [Texts, cs-CZ, resx] and becomes "Texts.resx". The match is by name
                // alone, not by folder.
                var languageNeutralFileName = string.Join(".", parts.Take(parts.Length - 2).Concat(new[] { parts[parts.Length - 1] }));
                if (files.Any(f => f.Name == languageNeutralFileName))
                {
                    files.Remove(file);
                }
            }
        }

        private async Task<string> GetNewResourceBindingAsync(DothtmlFileContext context, int selectionSpanStart, string resourceNamespace, string resourceClass, string resourceKey)
        {
            // Text outside any attribute gets a double-brace binding, and text inside an attribute
            // value gets a single-brace binding.
            var isdoubleQuoted = !context.SyntaxTree.GetNodeHierarchy(selectionSpanStart).OfType<DothtmlAttributeNode>().Any();

            var root = await context.DesignTimeTree.GetRootAsync();
            var controlAnalysisInfo = root.FindControl(selectionSpanStart);
            var namespaceImports = context.Configuration.Markup.ImportedNamespaces.Concat(
                controlAnalysisInfo.DataContextTypeStack?.NamespaceImports ?? ImmutableArray.Create<NamespaceImport>())
                .ToArray();
            // Imports come from the configuration and from the data context at the selection. When
            // none matches the class's namespace, the full namespace is written.
            var namespaceImport = namespaceImports.FirstOrDefault(n => n.Namespace == resourceNamespace);
            var namespacePrefix = namespaceImport.Namespace == null ? resourceNamespace : namespaceImport.Alias;
            // For namespace "App.Res", class "Texts" and key "Hi", this gives "{{resource:
            // App.Res.Texts.Hi}}" with no import, or "{{resource: R.Texts.Hi}}" with an import
            // aliased "R". An empty alias leaves only "Texts.Hi".
            var namespaceTail = (string.IsNullOrEmpty(namespacePrefix)) ? "" : namespacePrefix + ".";

            var bindingEncapsulator = (isdoubleQuoted) ? "{{" : "{";
            var bindingCloser = (isdoubleQuoted) ? "}}" : "}";

            return bindingEncapsulator + "resource: " + namespaceTail + resourceClass + "." + resourceKey + bindingCloser;
        }

        /// <summary>
        /// The RESX file is edited through an invisible editor buffer rather than directly on disk.
        /// The file is rewritten as XML produced by XDocument, and the method returns the key
        /// actually used. Every failure is reported to the user and then rethrown.
        /// </summary>
        public string AddResourceEntry(string fileName, string key, string value, string comment, bool hasErrors)
        {
            try
            {
                if (hasErrors)
                    throw new InvalidOperationException("Unable to continue due to unresolved errors in the dialog.");

                using (var documentEditor = invisibleEditorProvider.GetEditor(fileName, true, false))
                {
                    var xml = XDocument.Parse(documentEditor.TextBuffer.CurrentSnapshot.GetText());

                    // Only the first data element with the requested name is examined for a clash.
                    var res = xml.Root.Elements("data").FirstOrDefault(e => e.Attribute("name").Value == key);
                    if (res != null)
                    {
                        // The suffix is the lowest free number from 1 to 10000. For example, if
                        // "Hello" and "Hello_1" both exist, the suggestion is "Hello_2".
                        var uniqueKeyIndex = Enumerable.Range(1, 10000).FirstOrDefault(i => xml.Root.Elements("data").FirstOrDefault(e => e.Attribute("name").Value == $"{key}_{i}") is null);
                        var suggestedNewKey = $"{key}_{uniqueKeyIndex}";
                        // The existing value is trimmed before comparing, so whitespace around it
                        // does not prevent a merge.
                        if (res.Value.Trim() == value)
                        {
                            var answer = reportingService.ReportQuestion("DotVVM: Duplicate key detected with same value", $"Same record already exists. Do you want to merge them?");
                            // Merging keeps the key and the existing data element, so nothing is
                            // added.
                            if (answer == MessageBoxResult.Yes)
                            {
                                // The existing entry is reused with the same key
                                return key;
                            }
                            else if (reportingService.ReportQuestion("DotVVM: Duplicate key detected with same value", $"Key already exists. Do you want to store it as {suggestedNewKey}?") == MessageBoxResult.Yes)
                            {
                                key = suggestedNewKey;
                            }
                            else
                            {
                                // Declining both offers aborts the whole extraction through the
                                // catch below, and the markup is left unchanged.
                                throw new DuplicateKeyException($"Key {key} already exists!");
                            }
                        }
                        else if (reportingService.ReportQuestion("DotVVM: Duplicate key detected with different value", $"Key already exists. Do you want to store it as {suggestedNewKey}?") == MessageBoxResult.Yes)
                        {
                            key = suggestedNewKey;
                        }
                        else
                        {
                            throw new DuplicateKeyException($"Key {key} alreay exists!");
                        }
                    }
                    // xml:space="preserve" keeps the value's whitespace when the resource is read
                    // back.
                    xml.Root.Add(new XElement("data",
                        new XAttribute("name", key),
                        new XAttribute(XNamespace.Xml.GetName("space"), "preserve"),
                        new XElement("value", value),
                        new XElement("comment", comment)
                    ));

                    using (var edit = documentEditor.TextBuffer.CreateEdit())
                    {
                        // The whole buffer is replaced with the re-serialized document in one
                        // edit.
                        edit.Replace(new Span(0, documentEditor.TextBuffer.CurrentSnapshot.Length), xml.ToString());
                        edit.Apply();
                    }
                    // The document is saved right away, since the editor is never shown to the
                    // user.
                    documentEditor.TextBuffer.GetTextDocument().Save();
                    return key;
                }
            }
            catch (Exception ex)
            {
                // Rethrowing lets PerformDocumentsChangesAsync stop before the markup is replaced.
                reportingService.ReportError("DotVVM: Extract text to resource file", $"There was en error adding entry to resource file: {ex.Message}");
                throw;
            }
        }

        private async Task<ITypeSymbol> FindResourceClassAsync(string name, string fileFullPath, string projectFullPath)
        {
            // The class is looked up by the file name without extension, e.g. "Texts.resx" becomes
            // "Texts".
            name = Path.GetFileNameWithoutExtension(name);

            var project = workspace.CurrentSolution.Projects.FirstOrDefault(p => p.FilePath == projectFullPath);
            if (project is null) return null;

            var resourceDirectory = Path.GetDirectoryName(fileFullPath);
            // Only a symbol declared in a source file in the RESX file's folder, compared ignoring
            // case, is accepted. This picks the generated designer class over other types with the
            // same name.
            return (await project.GetCompilationAsync()).GetSymbolsWithName(name)
                .SingleOrDefault(s => s.Locations.Any(l => String.Compare(Path.GetDirectoryName(l.SourceTree.FilePath), resourceDirectory, true) == 0)) as ITypeSymbol;
        }

        private SnapshotSpan? GetSelection(ITextView textView, DothtmlEditorContext context)
        {
            // Text inside a binding or a directive is never offered for extraction.
            if (context.GetCurrentBinding() != null || context.GetCurrentDirective() != null)
            {
                return null;
            }

            var selectedSpan = textView.Selection.SelectedSpans.FirstOrDefault();
            // With only a caret and no selection, a name, value-text or literal node under the
            // caret is offered whole, using its core span.
            if (selectedSpan.Length == 0)
            {
                var node = context.CurrentNode;
                if (node is DothtmlNameNode || node is DothtmlValueTextNode || node is DothtmlLiteralNode)
                {
                    return new SnapshotSpan(textView.TextSnapshot, node.GetCoreSpan());
                }
            }

            // Otherwise every pure-text node that touches the selection is collected. An empty
            // result counts as continuous and returns the selection itself, which callers then
            // reject if it is empty or only whitespace.
            var fittingNodes = context.SyntaxTree.EnumerateNodes().Where(n => IsTextNode(n)).Where(n => n.GetCoreSpan().IntersectsWith(selectedSpan.Span)).ToArray();
            if (AreContinuous(fittingNodes)) return selectedSpan;

            return null;
        }

        private bool AreContinuous(IEnumerable<DothtmlNode> nodes)
        {
            int prevEnd = -1;
            foreach (var node in nodes)
            {
                // The check fails only when a node starts before the previous node ended. For
                // example, an end of 10 followed by a start of 8 fails, while gaps pass.
                if (prevEnd >= 0 && prevEnd > node.StartPosition) return false;
                prevEnd = node.EndPosition;
            }

            return true;
        }

        /// <summary>
        /// A node made only of text and whitespace tokens counts as text. A node with no tokens
        /// also passes.
        /// </summary>
        private bool IsTextNode(DothtmlNode node) => node.Tokens.All(t => t.Type == DothtmlTokenType.Text || t.Type == DothtmlTokenType.WhiteSpace);

        private class ActivityToken
        {
            public bool HasFocus { get; set; }
            public bool IsVisible { get; set; }
        }
    }
}
