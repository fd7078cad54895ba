// Stand-in for Visual Studio's Roslyn workspace (Microsoft.VisualStudio.LanguageServices.VisualStudioWorkspace): a Roslyn
// Workspace the host fills with the web project's documents. Applied changes update the solution and are written to the
// documents' files (an added document without a path goes into the project's folder); "go to definition" records the
// symbol's first source location as the place navigated to.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Host;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;

namespace Microsoft.VisualStudio.LanguageServices
{
    [Export(typeof(VisualStudioWorkspace))]
    public class VisualStudioWorkspace : Workspace
    {
        public VisualStudioWorkspace() : this(MefHostServices.DefaultHost) { }

        public VisualStudioWorkspace(HostServices hostServices) : base(hostServices, WorkspaceKind.Host) { }

        /// <summary>Where the last "go to definition" led (file and zero-based line), or null.</summary>
        public Location LastNavigationTarget { get; private set; }

        /// <summary>Adds a project, with its documents and references, to the current solution.</summary>
        public Project AddProject(ProjectInfo projectInfo)
        {
            OnProjectAdded(projectInfo);
            return CurrentSolution.GetProject(projectInfo.Id);
        }

        /// <summary>Replaces the current solution.</summary>
        public Solution SetSolution(Solution solution)
        {
            SetCurrentSolution(solution);
            return CurrentSolution;
        }

        /// <summary>Goes to the first source location of the symbol; false when it has none.</summary>
        public virtual bool TryGoToDefinition(ISymbol symbol, Project project, CancellationToken cancellationToken)
        {
            var location = symbol?.Locations.FirstOrDefault(l => l.IsInSource);
            if (location == null)
                return false;
            LastNavigationTarget = location;
            return true;
        }

        public override bool CanApplyChange(ApplyChangesKind feature)
        {
            switch (feature)
            {
                case ApplyChangesKind.ChangeDocument:
                case ApplyChangesKind.AddDocument:
                case ApplyChangesKind.RemoveDocument:
                    return true;
                default:
                    return false;
            }
        }

        protected override void ApplyDocumentTextChanged(DocumentId id, SourceText text)
        {
            var document = CurrentSolution.GetDocument(id);
            if (document?.FilePath != null && File.Exists(document.FilePath))
                File.WriteAllText(document.FilePath, text.ToString());
            OnDocumentTextChanged(id, text, PreservationMode.PreserveIdentity);
        }

        /// <summary>A document added without a path goes into the project's folder that its folders name.</summary>
        protected override void ApplyDocumentAdded(DocumentInfo info, SourceText text)
        {
            var projectDirectory = Path.GetDirectoryName(CurrentSolution.GetProject(info.Id.ProjectId)?.FilePath ?? "");
            if (info.FilePath == null && projectDirectory.Length > 0)
                info = info.WithFilePath(Path.Combine(new[] { projectDirectory }.Concat(info.Folders).Concat(new[] { info.Name }).ToArray()));
            if (info.FilePath != null && !File.Exists(info.FilePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(info.FilePath));
                File.WriteAllText(info.FilePath, text.ToString());
            }
            OnDocumentAdded(info.WithTextLoader(TextLoader.From(TextAndVersion.Create(text, VersionStamp.Create(), info.FilePath))));
        }

        protected override void ApplyDocumentRemoved(DocumentId documentId) => OnDocumentRemoved(documentId);
    }
}

namespace Microsoft.VisualStudio.LanguageServices.Implementation.ProjectSystem
{
    using Microsoft.VisualStudio.ComponentModelHost;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Implementation;
    using Microsoft.VisualStudio.TextManager.Interop;
    using Microsoft.VisualStudio.Utilities;

    /// <summary>
    /// A file opened in a buffer that no window shows, in the content type its extension maps to. Here the buffer is read
    /// from disk (there are no COM text lines, so <see cref="VsTextLines"/> is null), and it is written back on dispose
    /// when it was opened with needsSave. Unsaved changes stay with the document, as the running document table keeps
    /// them: the next invisible editor on the file gets them.
    /// </summary>
    public class InvisibleEditor : IDisposable
    {
        private static readonly Dictionary<string, TextDocument> UnsavedDocuments = new Dictionary<string, TextDocument>(StringComparer.OrdinalIgnoreCase);
        private readonly TextDocument document;
        private readonly bool needsSave;

        public InvisibleEditor(IServiceProvider serviceProvider, string filePath, IVsHierarchy hierarchy, bool needsSave, bool needsUndoDisabled)
        {
            this.needsSave = needsSave;
            // Paths come as Windows writes them: '\' separates folders there.
            filePath = filePath.Replace('\\', Path.DirectorySeparatorChar);
            if (!UnsavedDocuments.TryGetValue(filePath, out document))
            {
                var componentModel = (IComponentModel)serviceProvider.GetService(typeof(SComponentModel));
                var contentTypes = componentModel.GetService<IContentTypeRegistryService>();
                var contentType = componentModel.GetService<IFileExtensionRegistryService>().GetContentTypeForExtension(Path.GetExtension(filePath));
                document = TextDocument.Open(filePath, contentType == contentTypes.UnknownContentType ? contentTypes.GetContentType("text") : contentType);
            }
        }

        public IVsTextLines VsTextLines => null;
        public ITextBuffer TextBuffer => document.TextBuffer;

        public void Dispose()
        {
            if (needsSave && document.IsDirty)
                document.Save();
            if (document.IsDirty)
            {
                UnsavedDocuments[document.FilePath] = document;
                return;
            }
            UnsavedDocuments.Remove(document.FilePath);
            document.Dispose();
        }
    }
}
