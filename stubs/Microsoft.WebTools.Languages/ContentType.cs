// Stand-in for Visual Studio's HTML editor: content-type handlers, contained-language blocks, buffer generators and the
// projection buffer they fill, and the HTML validator the package trims. The contained-language buffer is a plain
// in-memory buffer holding the generated text (there is no projection graph here).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Common;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Def;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Generators;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Handlers;
using Microsoft.WebTools.Languages.Html.Editor.Projection;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using Microsoft.WebTools.Languages.Shared.Text;
using Microsoft.Web.Editor;

namespace Microsoft.Web.Editor
{
    /// <summary>A command target of the HTML editor's controller chain.</summary>
    public interface ICommandTarget
    {
        CommandStatus Status(Guid group, int id);
        CommandResult Invoke(Guid group, int id, object inputArg, ref object outputArg);
    }

    [Flags]
    public enum CommandStatus
    {
        NotSupported = 0,
        Supported = 1,
        Enabled = 2,
        SupportedAndEnabled = 3,
        Invisible = 0x10
    }

    public struct CommandResult
    {
        public CommandResult(bool executed, int result) { WasExecuted = executed; Result = result; }
        public static CommandResult Executed => new CommandResult(true, 0);
        public static CommandResult NotSupported => new CommandResult(false, 0);
        public bool WasExecuted { get; }
        public int Result { get; }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.ContentType.Def
{
    public interface IContentTypeHandler
    {
        void Init(HtmlEditorTree editorTree);
        ArtifactCollection CreateArtifactCollection();
        ICommandTarget GetCommandTargetOverrideOfLocation(ITextView textView, int bufferPosition);
        void UpdateContainedLanguageBuffers();
        /// <summary>The content type of the language at that position (a contained language's, else the buffer's).</summary>
        IContentType GetContentTypeOfLocation(int bufferPosition);
    }

    public interface IContentTypeHandlerProvider
    {
        IContentTypeHandler GetContentTypeHandler();
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.ContentType.Handlers
{
    using Microsoft.WebTools.Languages.Html.Editor.ContentType.Def;

    /// <summary>The handler of HTML content: no artifacts of its own, and the language blocks the providers give.</summary>
    public class HtmlContentTypeHandler : IContentTypeHandler
    {
        /// <summary>The language-block handler providers the host found (the [Export]ed ILanguageBlockHandlerProvider parts).</summary>
        public static IEnumerable<ILanguageBlockHandlerProvider> LanguageBlockHandlerProviders { get; set; } = new ILanguageBlockHandlerProvider[0];

        protected List<LanguageBlockHandler> LanguageBlockHandlers { get; } = new List<LanguageBlockHandler>();

        public HtmlEditorTree EditorTree { get; private set; }

        public virtual void Init(HtmlEditorTree editorTree)
        {
            EditorTree = editorTree;
            CreateBlockHandlers();
            editorTree.UpdateCompleted += (s, e) =>
            {
                if (IsSignificantTreeUpdate(e))
                    UpdateContainedLanguageBuffers();
            };
        }

        public virtual ArtifactCollection CreateArtifactCollection() => new ArtifactCollection((IArtifactProcessor)null);

        /// <summary>The command target of the language block at that position, or null for HTML itself.</summary>
        public virtual ICommandTarget GetCommandTargetOverrideOfLocation(ITextView textView, int bufferPosition) => null;

        public virtual void UpdateContainedLanguageBuffers()
        {
            foreach (var h in LanguageBlockHandlers)
                h.UpdateBuffer(false);
        }

        public IEnumerable<LanguageBlockHandler> GetLanguageBlockHandlers() => LanguageBlockHandlers;

        public virtual IContentType GetContentTypeOfLocation(int bufferPosition)
        {
            foreach (var h in LanguageBlockHandlers)
            {
                if (h.LanguageBlocks.Any(b => b.Start <= bufferPosition && bufferPosition <= b.End))
                    return h.ContentType;
            }
            return EditorTree?.TextBuffer.ContentType;
        }

        protected virtual bool IsSignificantTreeUpdate(HtmlTreeUpdatedEventArgs treeUpdatedEventArgs) => treeUpdatedEventArgs.FullParse;

        protected virtual void CreateBlockHandlers()
        {
            LanguageBlockHandlers.Clear();
            foreach (var provider in LanguageBlockHandlerProviders ?? new ILanguageBlockHandlerProvider[0])
                LanguageBlockHandlers.AddRange(provider.GetLanguageBlockHandlers(EditorTree));
        }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.ContentType
{
    /// <summary>Content types by name; the host hands in its registry.</summary>
    public static class ContentTypeManager
    {
        public static IContentTypeRegistryService ContentTypeRegistryService { get; set; }

        public static IContentType GetContentType(string contentTypeName)
            => (ContentTypeRegistryService ?? throw new InvalidOperationException("No content-type registry was handed in.")).GetContentType(contentTypeName);
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage
{
    /// <summary>The contained-language parts of a buffer's HTML document.</summary>
    public static class ContainedLanguageInfo
    {
        public static IEnumerable<LanguageBlockHandler> GetLanguageBlockHandlers(HtmlEditorTree tree)
            => (tree.ContentTypeHandler as Microsoft.WebTools.Languages.Html.Editor.ContentType.Handlers.HtmlContentTypeHandler)?.GetLanguageBlockHandlers() ?? new LanguageBlockHandler[0];
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Common
{
    /// <summary>A region of the HTML buffer written in another language.</summary>
    public class LanguageBlock : TextRange
    {
        public LanguageBlock(IArtifact artifact) : base(artifact.Start, artifact.Length) { Artifact = artifact; }
        public IArtifact Artifact { get; }
    }

    public class LanguageBlockCollection : List<LanguageBlock>
    {
        public void AddBlock(LanguageBlock block) => Add(block);
        public void SortByPosition() => Sort((a, b) => a.Start.CompareTo(b.Start));
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Def
{
    public interface ILanguageBlockHandlerProvider
    {
        IEnumerable<LanguageBlockHandler> GetLanguageBlockHandlers(HtmlEditorTree tree);
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Handlers
{
    /// <summary>Keeps the blocks of one contained language and regenerates its buffer when the tree changes.</summary>
    public abstract class LanguageBlockHandler
    {
        private BufferGenerator generator;

        protected LanguageBlockHandler(HtmlEditorTree editorTree, IContentType contentType)
        {
            EditorTree = editorTree;
            ContentType = contentType;
            editorTree.ArtifactsChanged += OnArtifactsChanged;
            editorTree.NewTree += OnNewTree;
            editorTree.UpdateCompletedHighPriority += OnUpdateCompletedHighPriority;
            editorTree.AttributesChanged += OnAttributesChanged;
            editorTree.PositionsOnlyChanged += OnPositionsOnlyChanged;
        }

        public HtmlEditorTree EditorTree { get; }
        public IContentType ContentType { get; }
        public LanguageBlockCollection LanguageBlocks { get; } = new LanguageBlockCollection();
        /// <summary>Set when the tree changed and the buffer has not been regenerated since.</summary>
        public bool RegenPending { get; protected set; } = true;
        public BufferGenerator BufferGenerator => generator ?? (generator = CreateBufferGenerator());

        protected abstract BufferGenerator CreateBufferGenerator();
        protected abstract void BuildLanguageBlockCollection();

        protected virtual void OnArtifactsChanged(object sender, EventArgs e) => RegenPending = true;
        protected virtual void OnNewTree(object sender, EventArgs e) => RegenPending = true;
        protected virtual void OnUpdateCompletedHighPriority(object sender, HtmlTreeUpdatedEventArgs e) => RegenPending = true;
        protected virtual void OnAttributesChanged(object sender, HtmlTreeAttributesChangedEventArgs e) => RegenPending = true;
        protected virtual void OnPositionsOnlyChanged(object sender, HtmlTreePositionsOnlyChangedEventArgs e) => RegenPending = true;

        public virtual void UpdateBuffer(bool force)
        {
            if (RegenPending || force)
            {
                BufferGenerator.Regenerate();
                RegenPending = false;
            }
        }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Projection
{
    public enum AdditionalContentInclusion
    {
        None,
        Left,
        Right,
        All
    }

    /// <summary>Maps a range of the HTML buffer to a range of the generated buffer.</summary>
    public class ProjectionMapping
    {
        public ProjectionMapping(int sourceStart, int projectionStart, int length, AdditionalContentInclusion contentInclusion)
        {
            SourceStart = sourceStart;
            ProjectionStart = projectionStart;
            Length = length;
            ContentInclusion = contentInclusion;
        }

        public int SourceStart { get; }
        public int ProjectionStart { get; }
        public int Length { get; }
        public AdditionalContentInclusion ContentInclusion { get; }
    }

    /// <summary>
    /// The generated buffer of a contained language. Here it is a plain in-memory buffer that holds the generated text
    /// (exposed under the name the package uses), with the mappings kept beside it.
    /// </summary>
    public class ProjectionBufferManager
    {
        public ProjectionBufferManager(ITextBuffer diskBuffer, IContentType contentType)
        {
            DiskBuffer = diskBuffer;
            IProjectionBuffer = new Microsoft.VisualStudio.Text.Implementation.TextBuffer(contentType, "");
        }

        public ITextBuffer DiskBuffer { get; }
        public ITextBuffer IProjectionBuffer { get; }
        public IReadOnlyList<ProjectionMapping> Mappings { get; private set; } = new ProjectionMapping[0];

        public void SetTextAndMappings(string text, ProjectionMapping[] mappings)
        {
            ((Microsoft.VisualStudio.Text.Implementation.TextBuffer)IProjectionBuffer).SetText(text);
            Mappings = mappings ?? new ProjectionMapping[0];
        }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Generators
{
    /// <summary>Generates the text of a contained-language buffer from the language blocks.</summary>
    public abstract class BufferGenerator
    {
        protected BufferGenerator(HtmlEditorTree editorTree, LanguageBlockCollection languageBlocks, IContentType contentType)
        {
            EditorTree = editorTree;
            LanguageBlocks = languageBlocks;
            ContentType = contentType;
        }

        protected BufferGenerator(HtmlEditorTree editorTree, LanguageBlockCollection languageBlocks) : this(editorTree, languageBlocks, null) { }

        public HtmlEditorTree EditorTree { get; }
        public LanguageBlockCollection LanguageBlocks { get; }
        public IContentType ContentType { get; }
        public ProjectionBufferManager ProjectionBuffer { get; private set; }
        protected virtual string BeginExternalSource => "";
        protected virtual string EndExternalSource => Environment.NewLine;

        /// <summary>Creates the generated buffer on first use; false when it cannot be had (no content type).</summary>
        protected virtual bool EnsureProjectionBuffer()
        {
            if (ProjectionBuffer == null && ContentType != null)
                ProjectionBuffer = new ProjectionBufferManager(EditorTree.TextBuffer, ContentType);
            return ProjectionBuffer != null;
        }

        protected virtual void AppendHeader(StringBuilder sb) { }
        protected virtual void AppendFooter(StringBuilder sb) { }
        protected abstract void RegenerateBuffer();
        public void Regenerate() => RegenerateBuffer();
    }

    public abstract class ArtifactBasedBufferGenerator : BufferGenerator
    {
        protected ArtifactBasedBufferGenerator(HtmlEditorTree editorTree, LanguageBlockCollection languageBlocks, IContentType contentType) : base(editorTree, languageBlocks, contentType) { }
        protected ArtifactBasedBufferGenerator(HtmlEditorTree editorTree, LanguageBlockCollection languageBlocks) : base(editorTree, languageBlocks) { }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Validation.Def
{
    using Microsoft.WebTools.Languages.Html.Tree.Nodes;

    public interface IHtmlElementValidator
    {
        /// <summary>Messages about the element, with the range each one is about.</summary>
        IEnumerable<Tuple<ITextRange, string>> ValidateElement(ElementNode element);
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Validation.Validators
{
    using Microsoft.WebTools.Languages.Html.Editor.Validation.Def;
    using Microsoft.WebTools.Languages.Html.Tree.Nodes;

    /// <summary>Reports an attribute whose name already stands earlier on the same element.</summary>
    public class AttributeUniquenessValidator : IHtmlElementValidator
    {
        public IEnumerable<Tuple<ITextRange, string>> ValidateElement(ElementNode element)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var a in element.Attributes)
            {
                if (!seen.Add(a.QualifiedName))
                    yield return Tuple.Create(a.NameRange, $"Attribute '{a.QualifiedName}' is a duplicate.");
            }
        }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Validation.AggregateValidators
{
    using Microsoft.WebTools.Languages.Html.Editor.Validation.Def;
    using Microsoft.WebTools.Languages.Html.Tree.Nodes;

    /// <summary>The element validators of one kind, created on first use.</summary>
    public class HtmlValidatorManager
    {
        private List<IHtmlElementValidator> _validators;

        private void EnsureValidators()
        {
            if (_validators == null)
                _validators = new List<IHtmlElementValidator> { new Microsoft.WebTools.Languages.Html.Editor.Validation.Validators.AttributeUniquenessValidator() };
        }

        public IEnumerable<Tuple<ITextRange, string>> Validate(ElementNode element)
        {
            EnsureValidators();
            return _validators.SelectMany(v => v.ValidateElement(element)).ToList();
        }
    }

    public class BaseAggregateValidator
    {
        internal HtmlValidatorManager ValidatorManager { get; } = new HtmlValidatorManager();
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Validation
{
    using Microsoft.WebTools.Languages.Html.Editor.Validation.AggregateValidators;

    /// <summary>Validates the elements of a buffer's tree.</summary>
    public class HtmlValidator
    {
        private readonly HtmlEditorTree tree;
        private readonly List<BaseAggregateValidator> _aggregateValidators = new List<BaseAggregateValidator> { new BaseAggregateValidator() };

        private HtmlValidator(HtmlEditorTree tree) { this.tree = tree; }

        public static HtmlValidator EnsureFromTextBuffer(ITextBuffer textBuffer, HtmlEditorTree tree)
            => textBuffer.Properties.GetOrCreateSingletonProperty(typeof(HtmlValidator), () => new HtmlValidator(tree));

        /// <summary>All messages for the current tree.</summary>
        public IList<Tuple<ITextRange, string>> Validate()
            => tree.ParseTree.AllElements().SelectMany(e => _aggregateValidators.SelectMany(v => v.ValidatorManager.Validate(e))).ToList();
    }
}
