// Stand-in for Visual Studio's HTML editor: the editor tree of a buffer, its document and the per-buffer/per-view service
// registry. The tree is rebuilt from the buffer's text after each change (artifacts first, through the content-type
// handler's artifact collection, then the elements), and raises the tree events the package listens to.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor.ContentType.Def;
using Microsoft.WebTools.Languages.Html.Tree;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Shared.Editor.Services;
using Microsoft.WebTools.Languages.Shared.Editor.Text;
using Microsoft.WebTools.Languages.Shared.Text;

namespace Microsoft.WebTools.Languages.Html.Editor.Tree
{
    public class HtmlTreeUpdatedEventArgs : EventArgs
    {
        public HtmlTreeUpdatedEventArgs(bool fullParse) { FullParse = fullParse; }
        public bool FullParse { get; }
    }

    public class HtmlTreeElementsChangedEventArgs : EventArgs
    {
        public HtmlTreeElementsChangedEventArgs(IReadOnlyList<ElementNode> elements) { Elements = elements; }
        public IReadOnlyList<ElementNode> Elements { get; }
    }

    public class HtmlTreeAttributesChangedEventArgs : EventArgs
    {
        public HtmlTreeAttributesChangedEventArgs(ElementNode element) { Element = element; }
        public ElementNode Element { get; }
    }

    public class HtmlTreePositionsOnlyChangedEventArgs : EventArgs { }

    public class HtmlEditorTree
    {
        private readonly object treeLock = new object();

        public HtmlEditorTree(ITextBuffer textBuffer, IContentTypeHandler contentTypeHandler = null)
        {
            TextBuffer = textBuffer;
            ContentTypeHandler = contentTypeHandler;
            // The tree itself follows artifact changes: the contained-language buffers are regenerated from the new artifacts.
            ArtifactsChanged += OnArtifactsChanged;
            contentTypeHandler?.Init(this);
            artifacts = contentTypeHandler?.CreateArtifactCollection() ?? new ArtifactCollection((IArtifactProcessor)null);
            scriptOrStyleTagNames = GetScriptOrStyleTagNames();
            Rebuild(null);
            textBuffer.ChangedLowPriority += OnTextBufferChanged;
        }

        public ITextBuffer TextBuffer { get; }
        public IContentTypeHandler ContentTypeHandler { get; }
        public ITextSnapshot TextSnapshot { get; private set; }
        public HtmlTree ParseTree { get; private set; }
        public RootNode RootNode => ParseTree?.RootNode;
        private ArtifactCollection artifacts;
        public ArtifactCollection ArtifactCollection => artifacts;

        public event EventHandler<EventArgs> NewTree;
        public event EventHandler<HtmlTreeElementsChangedEventArgs> ElementsAdded;
        public event EventHandler<HtmlTreeElementsChangedEventArgs> ElementsRemoved;
        public event EventHandler<HtmlTreeUpdatedEventArgs> UpdateCompletedHighPriority;
        public event EventHandler<HtmlTreeUpdatedEventArgs> UpdateCompleted;
        // The tree is always read again whole, so these two partial-update events never fire.
#pragma warning disable CS0067
        public event EventHandler<HtmlTreeAttributesChangedEventArgs> AttributesChanged;
        public event EventHandler<HtmlTreePositionsOnlyChangedEventArgs> PositionsOnlyChanged;
#pragma warning restore CS0067
        public event EventHandler<TextChangeEventArgs> ReflectTextChange;
        public event EventHandler<EventArgs> ArtifactsChanged;

        /// <summary>Where the position lies in the current tree (see <see cref="RootNode.GetPositionElement"/>).</summary>
        public Microsoft.WebTools.Languages.Html.Tree.Utility.HtmlPositionType GetPositionElement(int position, out ElementNode element, out AttributeNode attribute)
        {
            element = null;
            attribute = null;
            return RootNode?.GetPositionElement(position, out element, out attribute) ?? Microsoft.WebTools.Languages.Html.Tree.Utility.HtmlPositionType.Undefined;
        }

        /// <summary>Marks the whole tree as out of date; the next parse reads everything again.</summary>
        public void InvalidateAll() => IsDirty = true;

        public bool IsDirty { get; private set; }

        /// <summary>Reads the whole buffer again now.</summary>
        public void RequestFullParse() => Rebuild(null);

        public RootNode AcquireReadLock(Guid treeUserId)
        {
            System.Threading.Monitor.Enter(treeLock);
            return RootNode;
        }

        public bool ReleaseReadLock(Guid treeUserId)
        {
            System.Threading.Monitor.Exit(treeLock);
            return true;
        }

        private readonly IReadOnlyList<string> scriptOrStyleTagNames;

        /// <summary>The script and style tag names that the buffer's content type's tag-names services give.</summary>
        private IReadOnlyList<string> GetScriptOrStyleTagNames()
        {
            var exports = Microsoft.WebTools.Languages.Shared.Editor.Host.WebEditor.ExportProvider?
                .GetExports<Microsoft.WebTools.Languages.Html.Editor.DynamicExtensibility.IHtmlScriptOrStyleTagNamesServiceProvider, IDictionary<string, object>>();
            return (exports ?? Enumerable.Empty<Lazy<Microsoft.WebTools.Languages.Html.Editor.DynamicExtensibility.IHtmlScriptOrStyleTagNamesServiceProvider, IDictionary<string, object>>>())
                .Where(e => e.Metadata.TryGetValue("ContentTypes", out var types) && (types as IEnumerable<string> ?? new[] { types as string }).Any(t => t != null && TextBuffer.ContentType.IsOfType(t)))
                .Select(e => e.Value.GetScriptOrStyleTagNamesService(TextBuffer))
                .Where(service => service != null)
                .SelectMany(service => service.GetScriptTagNames().Concat(service.GetStyleTagNames()))
                .ToList();
        }

        private void OnArtifactsChanged(object sender, EventArgs e) => ContentTypeHandler?.UpdateContainedLanguageBuffers();

        private void OnTextBufferChanged(object sender, TextContentChangedEventArgs e)
        {
            var oldText = new SnapshotTextProvider(e.Before);
            var newText = new SnapshotTextProvider(e.After);
            foreach (var change in e.Changes)
            {
                ReflectTextChange?.Invoke(this, Microsoft.WebTools.Languages.Html.Editor.Text.TextChangeExtensions.ToTextChangeEventArgs(change, oldText, newText));
            }
            Rebuild(e);
        }

        /// <summary>Reads artifacts and elements again from the buffer's current text and raises the tree events.</summary>
        public void Rebuild(TextContentChangedEventArgs change)
        {
            var oldElements = ParseTree == null ? new List<ElementNode>() : ParseTree.AllElements().ToList();
            var snapshot = TextBuffer.CurrentSnapshot;
            var text = new SnapshotTextProvider(snapshot);
            lock (treeLock)
            {
                var fresh = artifacts.CreateNew();
                fresh.Build(text);
                artifacts = fresh;
                TextSnapshot = snapshot;
                ParseTree = new HtmlTree(text, artifacts, scriptOrStyleTagNames);
                IsDirty = false;
            }
            ArtifactsChanged?.Invoke(this, EventArgs.Empty);
            NewTree?.Invoke(this, EventArgs.Empty);
            var newElements = ParseTree.AllElements().ToList();
            if (oldElements.Count > 0)
                ElementsRemoved?.Invoke(this, new HtmlTreeElementsChangedEventArgs(oldElements));
            if (newElements.Count > 0)
                ElementsAdded?.Invoke(this, new HtmlTreeElementsChangedEventArgs(newElements));
            var args = new HtmlTreeUpdatedEventArgs(true);
            UpdateCompletedHighPriority?.Invoke(this, args);
            UpdateCompleted?.Invoke(this, args);
        }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Document
{
    using Microsoft.WebTools.Languages.Html.Editor.Tree;

    /// <summary>The HTML document of a buffer: owns its editor tree and registers itself in the buffer's services.</summary>
    public class HtmlEditorDocument : IDisposable
    {
        public HtmlEditorDocument(ITextBuffer textBuffer, IContentTypeHandler contentTypeHandler = null)
        {
            TextBuffer = textBuffer;
            HtmlEditorTree = new HtmlEditorTree(textBuffer, contentTypeHandler);
            ServiceManager.AddService(this, textBuffer);
            ServiceManager.AddService(HtmlEditorTree, textBuffer);
            if (contentTypeHandler != null)
                ServiceManager.AddService(contentTypeHandler, textBuffer);
        }

        public ITextBuffer TextBuffer { get; }
        public HtmlEditorTree HtmlEditorTree { get; }
        public Microsoft.WebTools.Languages.Html.Editor.Completion.Engine.HtmlCompletionEngine CompletionEngine { get; } = new Microsoft.WebTools.Languages.Html.Editor.Completion.Engine.HtmlCompletionEngine();

        public static HtmlEditorDocument FromTextBuffer(ITextBuffer textBuffer) => ServiceManager.GetService<HtmlEditorDocument>(textBuffer);

        /// <summary>The document of the buffer or of one of its source buffers, or null.</summary>
        public static HtmlEditorDocument TryFromTextBuffer(ITextBuffer textBuffer)
        {
            if (textBuffer == null) return null;
            var document = FromTextBuffer(textBuffer);
            if (document == null && textBuffer is Microsoft.VisualStudio.Text.Projection.IProjectionBuffer projection)
                document = projection.SourceBuffers.Select(TryFromTextBuffer).FirstOrDefault(d => d != null);
            return document;
        }

        /// <summary>The document of the view's buffer, or null.</summary>
        public static HtmlEditorDocument TryFromTextView(ITextView textView) => TryFromTextBuffer(textView?.TextBuffer);

        public void Dispose()
        {
            ServiceManager.RemoveService<HtmlEditorDocument>(TextBuffer);
            ServiceManager.RemoveService<HtmlEditorTree>(TextBuffer);
        }
    }
}

namespace Microsoft.WebTools.Languages.Shared.Editor.Services
{
    /// <summary>Services attached to a buffer or view, kept in its property bag under the service type.</summary>
    public static class ServiceManager
    {
        private static readonly object Pending = new object();

        private static Microsoft.VisualStudio.Utilities.PropertyCollection Bag(object owner)
            => (owner as Microsoft.VisualStudio.Utilities.IPropertyOwner)?.Properties ?? throw new ArgumentException("The owner has no properties.", nameof(owner));

        public static T GetService<T>(object owner) where T : class
            => owner != null && Bag(owner).TryGetProperty(typeof(T), out T service) ? service : null;

        public static void AddService<T>(T service, object owner) where T : class
        {
            var bag = Bag(owner);
            bag[typeof(T)] = service;
            if (bag.TryGetProperty(Tuple.Create(Pending, typeof(T)), out List<Action<T>> waiting))
            {
                bag.RemoveProperty(Tuple.Create(Pending, typeof(T)));
                foreach (var a in waiting) a(service);
            }
        }

        public static void RemoveService<T>(object owner) where T : class => Bag(owner).RemoveProperty(typeof(T));

        /// <summary>Calls back at once when the service is there, else when it is added.</summary>
        public static void AdviseServiceAdded<T>(object owner, Action<T> callback) where T : class
        {
            var existing = GetService<T>(owner);
            if (existing != null)
            {
                callback(existing);
                return;
            }
            Bag(owner).GetOrCreateSingletonProperty(Tuple.Create(Pending, typeof(T)), () => new List<Action<T>>()).Add(callback);
        }
    }

    public class WebTextViewListenerEventArgs : EventArgs
    {
        public WebTextViewListenerEventArgs(ITextView textView, ITextBuffer textBuffer)
        {
            TextView = textView;
            TextBuffer = textBuffer;
        }

        public ITextView TextView { get; }
        public ITextBuffer TextBuffer { get; }
    }

    /// <summary>Views disconnected from web buffers; the host raises this when it closes a view.</summary>
    public static class WebTextViewListenerEvents
    {
        public static event EventHandler<WebTextViewListenerEventArgs> TextViewDisconnected;

        public static void OnTextViewDisconnected(ITextView textView, ITextBuffer textBuffer)
            => TextViewDisconnected?.Invoke(null, new WebTextViewListenerEventArgs(textView, textBuffer));
    }
}

namespace Microsoft.WebTools.Languages.Shared.Editor.Services
{
    /// <summary>Limits an editor export to views with this role (MEF metadata "TextViewRoles").</summary>
    [System.ComponentModel.Composition.MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TextViewRoleAttribute : Attribute
    {
        public TextViewRoleAttribute(string role) { TextViewRoles = role; }
        public string TextViewRoles { get; }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Tree.Extensions
{
    using Microsoft.WebTools.Languages.Html.Editor.Tree;

    /// <summary>Questions about a position in an editor tree.</summary>
    public static class TreePositions
    {
        /// <summary>
        /// True when the position is right after the left separator of an artifact (where its content starts);
        /// <paramref name="artifact"/> is the artifact holding the position, if any.
        /// </summary>
        public static bool IsAtStartOfArtifact(HtmlEditorTree tree, int position, out int absoluteLocation, out IArtifact artifact)
        {
            absoluteLocation = position;
            artifact = null;
            var artifacts = tree?.ArtifactCollection;
            if (artifacts == null)
                return false;
            var index = artifacts.GetItemContaining(position);
            if (index < 0)
                return false;
            artifact = artifacts[index];
            absoluteLocation = artifact.InnerRange.Start;
            return position == artifact.InnerRange.Start;
        }
    }
}
