/*
 * Adds DOTHTML-specific handling to the editor's Format Document and Format Selection commands for
 * dothtml views. Before forwarding the command, the handler forces the HTML editor tree to
 * reparse. The next command target then does the actual formatting. After that, tag prefixes, tag
 * names, attribute names and inner-element property tags are recased to match the resolved control
 * metadata. A MEF-exported provider attaches one handler to each editable dothtml text view, and
 * all handlers share the exported service. The service holds the tree-reset and casing logic and
 * applies every casing change in one text edit inside one undo context.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.Html.Editor.Document;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.EditorCommands.FormatCommand
{
    public class DothtmlFormatCommandHandler : BaseCommandTarget
    {

        readonly DothtmlFormatCommandHandlerProvider provider;

        public DothtmlFormatCommandHandler(IVsTextView textViewAdapter, ITextView textView, DothtmlFormatCommandHandlerProvider provider) : base(textViewAdapter, textView, provider)
        {
            this.provider = provider;
        }

        public override Guid CommandGroupId => typeof(VSConstants.VSStd2KCmdID).GUID;
        /// <summary>
        /// Only these two commands from the standard editor command group reach Execute.
        /// </summary>
        public override uint[] CommandIds => new [] {
            (uint)VSConstants.VSStd2KCmdID.FORMATDOCUMENT,
            (uint)VSConstants.VSStd2KCmdID.FORMATSELECTION
        };

        /// <summary>
        /// Returns false without forwarding when no HTML editor tree is available. Returns true
        /// without recasing when the forwarded format command fails. Otherwise it returns the
        /// casing result.
        /// </summary>
        protected override bool Execute(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            var cmdGroup = this.CommandGroupId;
            if (!provider.Service.EnsureHtmlTreeReady(TextView)) return false;
            // The built-in formatter runs first, so the recasing edits are made against the
            // already formatted text. Recasing covers the whole file even for Format Selection.
            if (nextCommandTarget.Execute(ref cmdGroup, nCmdId, nCmdexecopt, pvaIn, pvaOut) != VSConstants.S_OK)
                return true;

            return provider.Service.FixDothtmlElementCasing(TextView);
        }
    }

    [Export(typeof(IVsTextViewCreationListener))]
    [Name("Dothtml Format Command Handler")]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    public class DothtmlFormatCommandHandlerProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {

        public DothtmlFormatCommandService Service { get; }

        [ImportingConstructor]
        public DothtmlFormatCommandHandlerProvider(DothtmlFormatCommandService service)
        {
            Service = service;
        }
        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {


            // The singleton property is keyed by type, so each text view gets at most one handler
            // even if creation is reported more than once.
            textView.Properties.GetOrCreateSingletonProperty(
                () => new DothtmlFormatCommandHandler(textViewAdapter, textView, this));

        }
    }

    [Export]
    public class DothtmlFormatCommandService
    {
        private readonly IUndoContextService undoContextService;
        private readonly IDothtmlCompletionContextProvider dothtmlCompletionContextProvider;

        [ImportingConstructor]
        public DothtmlFormatCommandService(IUndoContextService undoContextService, IDothtmlCompletionContextProvider dothtmlCompletionContextProvider)
        {
            this.undoContextService = undoContextService;
            this.dothtmlCompletionContextProvider = dothtmlCompletionContextProvider;
        }



        /// <summary>
        /// Returns false when the view has no dothtml buffer or no HTML editor document is attached
        /// to it. In that case the caller skips formatting entirely.
        /// </summary>
        public bool EnsureHtmlTreeReady(ITextView textView)
        {
            var dothtmlBuffer = textView.TextBuffer.GetDothtmlBuffer();
            if (dothtmlBuffer == null) return false;
            var document = HtmlEditorDocument.TryFromTextBuffer(dothtmlBuffer);

            if (document == null) return false;

            // Discards the tree's artifacts and invalidates all of it, then asks for a full parse,
            // so nothing incremental from earlier edits is reused.
            document.HtmlEditorTree.ArtifactCollection.Clear();
            document.HtmlEditorTree.InvalidateAll();
            document.HtmlEditorTree.RequestFullParse();
            return true;
        }


        public bool FixDothtmlElementCasing(ITextView textView)
        {
            // The context is treated as a DothtmlFileContext; its syntax tree supplies the
            // elements and its control resolver supplies the canonical names.
            var dothtmlContext = this.dothtmlCompletionContextProvider.GetContext(textView);

            // Everything inside this block undoes as a single "Format DOTHTML File" step.
            using (var token = this.undoContextService.Create("Format DOTHTML File"))
            {

                // Every change is collected against the snapshot that exists when the edit is
                // created. This lets spans taken from the syntax tree be used directly and applied
                // together in one Apply.
                var edit = textView.TextBuffer.CreateEdit();
                try
                {
                    foreach (var element in ((DothtmlFileContext)dothtmlContext).SyntaxTree.EnumerateNodes().OfType<DothtmlElementNode>())
                    {
                        FixElement(edit, ((DothtmlFileContext)dothtmlContext).ControlResolver, element);
                    }

                    edit.Apply();
                }
                catch (Exception e)
                {
                    // Cancel releases the pending edit so the buffer is not left locked by it, and
                    // the bare throw rethrows the original exception unchanged.
                    edit.Cancel();
                    throw;
                }
            }

            return true;
        }

        /// <summary>
        /// Does nothing for elements whose control cannot be resolved. Otherwise it queues recasing
        /// for the tag, its attributes and its direct inner-element property children.
        /// </summary>
        private void FixElement(ITextEdit edit, DesignTimeControlResolver controlResolver, DothtmlElementNode element)
        {
            var type = (DesignTimeControlMetadata)controlResolver.ResolveControl(element.TagPrefix, element.TagName, out _);
            if (type != null)
            {
                // The first registered full tag name is taken as the canonical spelling.
                var fullName = type.FullTagNames.FirstOrDefault();
                // Unprefixed elements keep their tag untouched. For example, a tag written
                // "dot:textbox" resolving to "dot:TextBox" qualifies, and is split at the colon
                // into prefix "dot" and name "TextBox".
                if (fullName != null && fullName != element.FullTagName && !string.IsNullOrEmpty(element.TagPrefix))
                {
                    var prefix = fullName.Substring(0, fullName.IndexOf(":", StringComparison.Ordinal));
                    var name = fullName.Substring(fullName.IndexOf(":", StringComparison.Ordinal) + 1);
                    edit.FixCapitalization(element.TagPrefixNode.GetCoreSpan(), prefix);
                    edit.FixCapitalization(element.TagNameNode.GetCoreSpan(), name);
                }

                foreach (var attribute in element.Attributes)
                {
                    // Only attributes that resolve to a control property and whose written name
                    // differs from the property's name are rewritten. For example, "text"
                    // resolving to property "Text" becomes "Text".
                    if (type.TryGetProperty(attribute.AttributeName, out var property) &&
                        property.Name != attribute.AttributeName)
                    {
                        edit.FixCapitalization(attribute.AttributeNameNode.NameToken.GetSpan(), property.Name);
                    }
                }

                foreach (var childProperty in element.Content.OfType<DothtmlElementNode>())
                {
                    // A child element counts only if its tag resolves to a property that the
                    // control maps as an inner element, for example a child tag "columns"
                    // resolving to property "Columns".
                    if (type.TryGetProperty(childProperty.FullTagName, out var prop) &&
                        prop.MarkupOptions.MappingMode.HasFlag(MappingMode.InnerElement))
                    {
                        if (prop.Name != childProperty.FullTagName)
                        {
                            edit.FixCapitalization(childProperty.TagNameNode.NameToken.GetSpan(), prop.Name);
                            // The matching end tag is renamed too, so the start and end tags keep
                            // the same spelling.
                            if (childProperty.CorrespondingEndTag != null)
                            {
                                edit.FixCapitalization(childProperty.CorrespondingEndTag.TagNameNode.NameToken.GetSpan(),
                                    prop.Name);
                            }
                        }
                    }
                }
            }
        }
    }
}
