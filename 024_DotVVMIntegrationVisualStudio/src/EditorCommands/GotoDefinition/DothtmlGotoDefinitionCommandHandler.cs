/*
 * Routes the Go To Definition command in interactive dothtml views to a shared navigation service.
 * When a view is created, the exported provider attaches a command handler to it and passes itself
 * along, so the handler can reach the provider's service provider and navigation service. During
 * an automation function the command goes on down the command chain. Otherwise the provider's
 * service is asked to navigate from the view.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.Html.Editor.Document;
using Microsoft.Html.Editor.Schemas.Interfaces;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.Html.Core.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorCommands.GotoDefinition
{
    internal class DothtmlGotoDefinitionCommandHandler : BaseCommandTarget
    {
        private DothtmlGotoDefinitionHandlerProvider provider;

        /// <summary>
        /// Identifies the standard 97 command group; together with CommandIds it names GotoDefn as
        /// the only command this target declares.
        /// </summary>
        public override Guid CommandGroupId { get; } = typeof(VSConstants.VSStd97CmdID).GUID;

        public override uint[] CommandIds { get; } = new uint[] { (uint)VSConstants.VSStd97CmdID.GotoDefn };

        public DothtmlGotoDefinitionCommandHandler(IVsTextView textViewAdapter, ITextView textView,
            DothtmlGotoDefinitionHandlerProvider provider) : base(textViewAdapter, textView, provider)
        {
            this.provider = provider;
        }

        protected override bool Execute(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut,
            NextIOleCommandTarget nextCommandTarget)
        {
            // While an automation function is running, the custom navigation is skipped and the
            // command is handed on unchanged.
            if (VsShellUtilities.IsInAutomationFunction(provider.ServiceProvider))
            {
                // A local copy is needed because Execute takes the group by ref, and a property
                // cannot be passed by ref.
                var commandGroup = new Guid(CommandGroupId.ToString());
                // The next target's result counts as handled only when it is greater than zero.
                return nextCommandTarget.Execute(ref commandGroup, nCmdId, nCmdexecopt, pvaIn, pvaOut) > 0;
            }
            else return provider.Service.AttemptGoTo(TextView);
        }
    }

    [Export(typeof(IVsTextViewCreationListener)), Name("Dotvvm GotoDefinition Handler Register")]
    [ContentType("dothtml"), TextViewRole(PredefinedTextViewRoles.Interactive)]
    public class DothtmlGotoDefinitionHandlerProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        public DothtmlGotoDefinitionService Service { get; }

        [ImportingConstructor]
        public DothtmlGotoDefinitionHandlerProvider(DothtmlGotoDefinitionService service) =>
            Service = service;

        /// <summary>
        /// Storing the handler as a singleton property keyed by its type means repeated creation
        /// events for the same view reuse one handler.
        /// </summary>
        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter) =>
            textView.Properties.GetOrCreateSingletonProperty<DothtmlGotoDefinitionCommandHandler>(() => new DothtmlGotoDefinitionCommandHandler(textViewAdapter, textView, this));
    }
}
