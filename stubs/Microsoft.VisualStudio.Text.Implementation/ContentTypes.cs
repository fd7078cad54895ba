// Stand-in for Visual Studio's editor implementation: the content-type and file-extension registries, a text document
// that gives a buffer its file path, and a classification-type registry, each exported for the example host's MEF
// composition.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace Microsoft.VisualStudio.Text.Implementation
{
    public class ContentType : IContentType
    {
        internal ContentType(string typeName, IEnumerable<IContentType> baseTypes)
        {
            TypeName = typeName;
            BaseTypes = baseTypes.ToList();
        }

        public string TypeName { get; }
        public string DisplayName => TypeName;
        public IEnumerable<IContentType> BaseTypes { get; }
        public bool IsOfType(string type) => string.Equals(TypeName, type, StringComparison.OrdinalIgnoreCase) || BaseTypes.Any(b => b.IsOfType(type));
        public override string ToString() => TypeName;
    }

    [Export(typeof(IContentTypeRegistryService))]
    public class ContentTypeRegistry : IContentTypeRegistryService
    {
        private readonly Dictionary<string, ContentType> types = new Dictionary<string, ContentType>(StringComparer.OrdinalIgnoreCase);

        public ContentTypeRegistry()
        {
            UnknownContentType = AddContentType("UNKNOWN", new string[0]);
            AddContentType("any", new string[0]);
            AddContentType("text", new[] { "any" });
            AddContentType("code", new[] { "text" });
            AddContentType("projection", new[] { "any" });
        }

        public IContentType UnknownContentType { get; }
        public IEnumerable<IContentType> ContentTypes => types.Values.ToList();

        public IContentType GetContentType(string typeName) => types.TryGetValue(typeName, out var t) ? t : null;

        public IContentType AddContentType(string typeName, IEnumerable<string> baseTypeNames)
        {
            if (types.ContainsKey(typeName))
                throw new InvalidOperationException($"Content type {typeName} already exists.");
            var bases = (baseTypeNames ?? new string[0]).Select(n => GetContentType(n) ?? throw new InvalidOperationException($"Unknown base content type {n}.")).ToList();
            var t = new ContentType(typeName, bases);
            types.Add(typeName, t);
            return t;
        }

        /// <summary>Returns the content type, adding it with the given base types when it is not yet known.</summary>
        public IContentType GetOrAddContentType(string typeName, params string[] baseTypeNames)
            => GetContentType(typeName) ?? AddContentType(typeName, baseTypeNames);

        public void RemoveContentType(string typeName) => types.Remove(typeName);
    }

    /// <summary>The file extensions mapped to content types (a file opens in the content type of its extension).</summary>
    [Export(typeof(IFileExtensionRegistryService))]
    public class FileExtensionRegistry : IFileExtensionRegistryService
    {
        private readonly Dictionary<string, IContentType> types = new Dictionary<string, IContentType>(StringComparer.OrdinalIgnoreCase);
        private readonly IContentTypeRegistryService contentTypes;

        [ImportingConstructor]
        public FileExtensionRegistry(IContentTypeRegistryService contentTypes) { this.contentTypes = contentTypes; }

        public IContentType GetContentTypeForExtension(string extension)
            => types.TryGetValue(extension.TrimStart('.'), out var t) ? t : contentTypes.UnknownContentType;

        public IEnumerable<string> GetExtensionsForContentType(IContentType contentType)
            => types.Where(t => t.Value == contentType).Select(t => t.Key).ToList();

        public void AddFileExtension(string extension, IContentType contentType) => types[extension.TrimStart('.')] = contentType;

        public void RemoveFileExtension(string extension) => types.Remove(extension.TrimStart('.'));
    }

    [Export(typeof(IClassificationTypeRegistryService))]
    public class ClassificationTypeRegistry : IClassificationTypeRegistryService
    {
        private readonly Dictionary<string, ClassificationType> types = new Dictionary<string, ClassificationType>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Asking for a name that is not yet registered creates and keeps a classification type
        /// with no base types in this stub, whereas the editor's registry returns null for it.
        /// </summary>
        public IClassificationType GetClassificationType(string type)
        {
            lock (types)
            {
                if (!types.TryGetValue(type, out var t))
                    types[type] = t = new ClassificationType(type, new IClassificationType[0]);
                return t;
            }
        }

        /// <summary>
        /// A name that already exists is silently replaced here, whereas the editor's registry
        /// throws InvalidOperationException for it.
        /// </summary>
        public IClassificationType CreateClassificationType(string type, IEnumerable<IClassificationType> baseTypes)
        {
            lock (types)
                return types[type] = new ClassificationType(type, baseTypes);
        }

        public IClassificationType CreateTransientClassificationType(IEnumerable<IClassificationType> baseTypes)
            => new ClassificationType(string.Join(" - ", baseTypes.Select(b => b.Classification)), baseTypes);
        public IClassificationType CreateTransientClassificationType(params IClassificationType[] baseTypes)
            => CreateTransientClassificationType((IEnumerable<IClassificationType>)baseTypes);
        /// <summary>
        /// The layer argument is ignored in this stub and every type reports the default layer,
        /// unlike the editor, which places the type in the layer it is given.
        /// </summary>
        public ILayeredClassificationType GetClassificationType(ClassificationLayer layer, string type) => (ILayeredClassificationType)GetClassificationType(type);
        public ILayeredClassificationType CreateClassificationType(ClassificationLayer layer, string type, IEnumerable<IClassificationType> baseTypes) => (ILayeredClassificationType)CreateClassificationType(type, baseTypes);
    }

    public class ClassificationType : ILayeredClassificationType
    {
        internal ClassificationType(string classification, IEnumerable<IClassificationType> baseTypes)
        {
            Classification = classification;
            BaseTypes = baseTypes.ToList();
        }

        public string Classification { get; }
        public IEnumerable<IClassificationType> BaseTypes { get; }
        public bool IsOfType(string type) => string.Equals(Classification, type, StringComparison.OrdinalIgnoreCase) || BaseTypes.Any(b => b.IsOfType(type));
        public ClassificationLayer Layer => ClassificationLayer.Default;
        public override string ToString() => Classification;
    }

    /// <summary>A document over a buffer; registers itself in the buffer's properties, where callers look for the file path.</summary>
    public class TextDocument : ITextDocument
    {
        public TextDocument(ITextBuffer textBuffer, string filePath)
        {
            TextBuffer = textBuffer;
            FilePath = filePath;
            textBuffer.Properties[typeof(ITextDocument)] = this;
            textBuffer.Changed += (s, e) => { IsDirty = true; LastContentModifiedTime = DateTime.UtcNow; };
        }

        /// <summary>Opens a file from disk into a new buffer of the given content type.</summary>
        public static TextDocument Open(string filePath, IContentType contentType)
            => new TextDocument(new TextBuffer(contentType, File.ReadAllText(filePath)), filePath);

        public string FilePath { get; private set; }
        public ITextBuffer TextBuffer { get; }
        public bool IsDirty { get; private set; }
        public bool IsReloading => false;
        public DateTime LastSavedTime { get; private set; }
        public DateTime LastContentModifiedTime { get; private set; }
        public Encoding Encoding { get; set; } = new UTF8Encoding(false);
        /// <summary>
        /// These accessors drop every handler, so DirtyStateChanged, FileActionOccurred and
        /// EncodingChanged never fire here, unlike the editor's document, which raises them when
        /// the dirty state changes, on saves and reloads, and when the encoding changes.
        /// </summary>
        public event EventHandler DirtyStateChanged { add { } remove { } }
        public event EventHandler<TextDocumentFileActionEventArgs> FileActionOccurred { add { } remove { } }
        public event EventHandler<EncodingChangedEventArgs> EncodingChanged { add { } remove { } }

        public void Save()
        {
            File.WriteAllText(FilePath, TextBuffer.CurrentSnapshot.GetText(), Encoding);
            IsDirty = false;
            LastSavedTime = DateTime.UtcNow;
        }

        public void Dispose() => TextBuffer.Properties.RemoveProperty(typeof(ITextDocument));

        /// <summary>
        /// All of the explicit members below only throw NotSupportedException in this stub, whereas
        /// the editor's document performs the rename, reload, save-as, save-copy and dirty-state
        /// update.
        /// </summary>
        void global::Microsoft.VisualStudio.Text.ITextDocument.SetEncoderFallback(global::System.Text.EncoderFallback fallback) => throw new System.NotSupportedException();
        void global::Microsoft.VisualStudio.Text.ITextDocument.Rename(string newFilePath) => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.ReloadResult global::Microsoft.VisualStudio.Text.ITextDocument.Reload() => throw new System.NotSupportedException();
        global::Microsoft.VisualStudio.Text.ReloadResult global::Microsoft.VisualStudio.Text.ITextDocument.Reload(global::Microsoft.VisualStudio.Text.EditOptions options) => throw new System.NotSupportedException();
        void global::Microsoft.VisualStudio.Text.ITextDocument.SaveAs(string filePath, bool overwrite) => throw new System.NotSupportedException();
        void global::Microsoft.VisualStudio.Text.ITextDocument.SaveAs(string filePath, bool overwrite, bool createFolder) => throw new System.NotSupportedException();
        void global::Microsoft.VisualStudio.Text.ITextDocument.SaveAs(string filePath, bool overwrite, global::Microsoft.VisualStudio.Utilities.IContentType newContentType) => throw new System.NotSupportedException();
        void global::Microsoft.VisualStudio.Text.ITextDocument.SaveAs(string filePath, bool overwrite, bool createFolder, global::Microsoft.VisualStudio.Utilities.IContentType newContentType) => throw new System.NotSupportedException();
        void global::Microsoft.VisualStudio.Text.ITextDocument.SaveCopy(string filePath, bool overwrite) => throw new System.NotSupportedException();
        void global::Microsoft.VisualStudio.Text.ITextDocument.SaveCopy(string filePath, bool overwrite, bool createFolder) => throw new System.NotSupportedException();
        void global::Microsoft.VisualStudio.Text.ITextDocument.UpdateDirtyState(bool isDirty, global::System.DateTime lastContentModifiedTime) => throw new System.NotSupportedException();
    }
}
