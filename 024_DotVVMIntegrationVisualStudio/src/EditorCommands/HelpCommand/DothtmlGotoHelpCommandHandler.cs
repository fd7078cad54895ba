/*
 * Opens online help for the dothtml element or attribute under the caret when F1 is pressed. The
 * exported provider attaches one handler per interactive view and gives it the exported
 * HelpCommandService. The handler delegates to that service and passes a callback that starts a
 * process for the link. The service finds where the caret sits in the HTML editor tree and looks
 * up metadata for the enclosing element. It takes the description URL of the element or of the
 * current attribute, calls the callback only for a non-empty absolute URL, and returns whether it
 * did.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.Html.Editor.Document;
using Microsoft.Html.Editor.Schemas.Interfaces;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorCommands.HelpCommand
{
    public class DothtmlGotoHelpCommandHandler : BaseCommandTarget
    {
        public override Guid CommandGroupId { get; } = typeof(VSConstants.VSStd97CmdID).GUID;

        public override uint[] CommandIds { get; } = new uint[] { (uint)VSConstants.VSStd97CmdID.F1Help };

        /// <summary>
        /// Taken from the provider once in the constructor, so replacing the provider's Service
        /// later does not affect existing handlers.
        /// </summary>
        private HelpCommandService service;

        public DothtmlGotoHelpCommandHandler(IVsTextView textViewAdapter, ITextView textView,
            DothtmlGotoHelpHandlerProvider provider) : base(textViewAdapter, textView, provider)
        {
            this.service = provider.Service;
        }

        protected override bool Execute(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut,
            NextIOleCommandTarget nextCommandTarget)
        {
            // The callback hands the link to Process.Start; the bool result reports whether help
            // was opened.
            return service.GoToOnlineHelp(TextView, link => Process.Start(link));
        }
    }

    [Export(typeof(IVsTextViewCreationListener)), ContentType("dothtml"), TextViewRole(PredefinedTextViewRoles.Interactive)]
    public class DothtmlGotoHelpHandlerProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        public HelpCommandService Service { get; set; }

        [ImportingConstructor]
        public DothtmlGotoHelpHandlerProvider(HelpCommandService helpCommandService) => Service = helpCommandService;

        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter) =>
            textView.Properties.GetOrCreateSingletonProperty<DothtmlGotoHelpCommandHandler>(() => new DothtmlGotoHelpCommandHandler(textViewAdapter, textView, this));
    }

    [Export]
    public class HelpCommandService
    {
        /// <summary>
        /// Returns false when the view has no HTML editor tree, when the caret is neither on an
        /// element name nor in an attribute value, or when no usable absolute URL is found.
        /// </summary>
        public bool GoToOnlineHelp(ITextView textView, Func<string, Process> helpStarter)
        {
            var doc = HtmlEditorDocument.TryFromTextView(textView);
            var tree = doc?.HtmlEditorTree;
            if (tree == null)
            {
                return false;
            }

            // The caret offset is classified, and the enclosing element and current attribute
            // nodes come back through the out parameters.
            var pos = tree.GetPositionElement(textView.Caret.Position.BufferPosition.Position, out ElementNode containingElement, out AttributeNode currentAttribute);
            // elmInfo may be null; the null-conditional operators below then yield a null URL
            // instead of throwing.
            var elmInfo = HtmlTreeHandler.GetInfo(containingElement);
            string url;
            switch (pos)
            {
                case HtmlPositionType.AttributeValue:
                    var attrInfo = elmInfo?.GetAttribute(currentAttribute.QualifiedName);
                    url = attrInfo?.Description?.Url;
                    break;
                case HtmlPositionType.ElementName:
                    url = elmInfo?.Description?.Url;
                    break;
                // Any other caret position, such as inside text content, has no help target.
                default:
                    url = null;
                    break;
            }

            // Relative or malformed links are rejected, e.g. "controls/button" fails the
            // absolute-URI check, so nothing is started and false is returned.
            if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                helpStarter(url);
                return true;
            }
            return false;
        }
    }
}
