// The example host's web project and open documents: what Visual Studio's project system and editor give the package.
// A project folder's C# files go into the stand-in VisualStudioWorkspace as one C# project (referencing the framework
// assemblies and the markup framework), its .dothtml/.dotmaster/.dotcontrol files as additional documents. A file opens
// into the stand-in editor: a text buffer of the content type its extension maps to, the HTML editor's document and
// classifier over it (with the package's content type handler), and a view whose buffer is the HTML editor's projection
// of the file and its contained-language buffers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Implementation;
using TextDocument = Microsoft.VisualStudio.Text.Implementation.TextDocument;
using Microsoft.WebTools.Languages.Html.Editor.Classification;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage;
using Microsoft.WebTools.Languages.Html.Editor.ContentType.Def;
using Microsoft.WebTools.Languages.Html.Editor.Document;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed class WebProject
    {
        public static readonly string[] MarkupExtensions = { ".dothtml", ".dotmaster", ".dotcontrol" };

        private WebProject(string directory, Project project)
        {
            Directory = directory;
            RoslynProject = project;
        }

        public string Directory { get; }
        public Project RoslynProject { get; }
        public string ProjectFilePath => RoslynProject.FilePath;

        public static WebProject Open(VisualStudioHost host, string directory)
        {
            directory = Path.GetFullPath(directory);
            var name = Path.GetFileName(directory.TrimEnd(Path.DirectorySeparatorChar));
            var projectId = ProjectId.CreateNewId(name);
            var files = System.IO.Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar) && !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToList();
            DocumentInfo Document(string file) => DocumentInfo.Create(DocumentId.CreateNewId(projectId), Path.GetFileName(file),
                loader: TextLoader.From(TextAndVersion.Create(SourceText.From(File.ReadAllText(file)), VersionStamp.Create(), file)), filePath: file);

            var references = new[] { typeof(object), typeof(Uri), typeof(Enumerable), typeof(DotVVM.Framework.Configuration.DotvvmConfiguration) }
                .Select(t => MetadataReference.CreateFromFile(new Uri(t.Assembly.CodeBase).LocalPath)).ToList();
            var info = ProjectInfo.Create(projectId, VersionStamp.Create(), name, name, LanguageNames.CSharp,
                filePath: Path.Combine(directory, name + ".csproj"),
                outputFilePath: Path.Combine(directory, "bin", name + ".dll"),
                compilationOptions: new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary),
                documents: files.Where(f => f.EndsWith(".cs", StringComparison.OrdinalIgnoreCase)).Select(Document),
                metadataReferences: references,
                additionalDocuments: files.Where(f => MarkupExtensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase)).Select(Document));
            var project = new WebProject(directory, host.Workspace.AddProject(info));
            var hierarchy = new HostProjectHierarchy(info.FilePath, files, host.Dte);
            hierarchy.Project.Object = new HostVsProject(hierarchy.Project, references.Select(r => r.FilePath).ToList());
            host.Solution.Open(hierarchy);
            return project;
        }

        public IEnumerable<string> MarkupFiles => RoslynProject.AdditionalDocuments.Select(d => d.FilePath);
    }

    /// <summary>A file open in the stand-in editor.</summary>
    public sealed class OpenDocument
    {
        private OpenDocument(string filePath, TextDocument document, ITextView view, HtmlEditorDocument htmlDocument)
        {
            FilePath = filePath;
            Document = document;
            TextView = view;
            HtmlDocument = htmlDocument;
        }

        public string FilePath { get; }
        public TextDocument Document { get; }
        /// <summary>The file's own buffer (content type by extension).</summary>
        public ITextBuffer TextBuffer => Document.TextBuffer;
        public ITextView TextView { get; }
        public HtmlEditorDocument HtmlDocument { get; }

        public static OpenDocument Open(VisualStudioHost host, string filePath)
        {
            filePath = Path.GetFullPath(filePath);
            var contentType = host.GetContentTypeOfFile(filePath);
            var document = TextDocument.Open(filePath, contentType);
            HtmlEditorDocument htmlDocument = null;
            ITextBuffer viewBuffer = document.TextBuffer;
            if (contentType.IsOfType("htmlx"))
            {
                // The HTML editor: the content type handler of the file's content type, the document and tree, its
                // classifier, and the projection the view shows (the file plus the contained-language buffers).
                var handler = host.GetForContentType<IContentTypeHandlerProvider>(contentType).FirstOrDefault()?.GetContentTypeHandler();
                htmlDocument = new HtmlEditorDocument(document.TextBuffer, handler);
                // The class attribute's values: the class names of the style sheets of the project holding the file.
                var project = host.Solution.Projects.FirstOrDefault(p => filePath.StartsWith(p.ProjectDirectory, StringComparison.Ordinal));
                htmlDocument.CompletionEngine.AddProvider("Values", "", "class", new Microsoft.WebTools.Languages.Html.Editor.Completion.CssClassNameCompletionProvider(
                    () => project?.Files.Where(f => f.EndsWith(".css", StringComparison.OrdinalIgnoreCase)) ?? Enumerable.Empty<string>()));
                new HtmlClassifier(htmlDocument.HtmlEditorTree);
                htmlDocument.HtmlEditorTree.RequestFullParse();
                var containedBuffers = ContainedLanguageInfo.GetLanguageBlockHandlers(htmlDocument.HtmlEditorTree)
                    .Select(h => { h.UpdateBuffer(true); return h.BufferGenerator.ProjectionBuffer?.IProjectionBuffer; })
                    .Where(b => b != null);
                viewBuffer = new HtmlProjectionBuffer(host.ContentTypes.GetContentType("HTMLXProjection"), document.TextBuffer, containedBuffers);
            }
            var view = new ProjectionTextView(viewBuffer, document.TextBuffer, PredefinedTextViewRoles.Document, PredefinedTextViewRoles.Editable, PredefinedTextViewRoles.Interactive, PredefinedTextViewRoles.Analyzable);
            EditorAdapters.ViewCreated(host, view, contentType);
            return new OpenDocument(filePath, document, view, htmlDocument);
        }

        /// <summary>The offset of a 1-based line and column in the file.</summary>
        public SnapshotPoint GetPoint(int line, int column)
        {
            var snapshotLine = TextBuffer.CurrentSnapshot.GetLineFromLineNumber(line - 1);
            return new SnapshotPoint(TextBuffer.CurrentSnapshot, Math.Min(snapshotLine.Start.Position + column - 1, snapshotLine.End.Position));
        }

        public string Describe(SnapshotSpan span)
        {
            var line = span.Start.GetContainingLine();
            return $"{line.LineNumber + 1}:{span.Start.Position - line.Start.Position + 1}";
        }
    }
}
