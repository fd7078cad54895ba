/*
 * Dumps the editor's analysis state for a dothtml view to JSON files when its command runs.
 * Execute fetches the completion context for the current view and passes each part to
 * TryWriteClass, which writes one new file per part into the configured debug dump folder. The
 * serializer is built once per handler with a contract resolver that drops parent links and editor
 * property bags, keeps only names on Roslyn symbols and renames listed members, which keeps the
 * object graphs finite.
 */
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.IO;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DotVVM.Integration.VisualStudio.EditorCommands.DebugSnapshot
{
    public class DebugSnapshotCommandHandler : BaseCommandTarget
    {
        public DebugSnapshotProvider Provider { get; private set; }

        public override Guid CommandGroupId => new Guid("{9b529dc2-a902-4eea-9dce-9e348551aba6}");

        /// <summary>
        /// Only command 776 in the group above is routed to this handler.
        /// </summary>
        public override uint[] CommandIds => new uint[] { 776u };

        /// <summary>
        /// Every dump of this handler shares this serializer, so settings changed in Execute carry
        /// over to later dumps.
        /// </summary>
        public JsonSerializer Serializer { get; set; }

        public DebugSnapshotCommandHandler(IVsTextView textViewAdapter, ITextView textView, DebugSnapshotProvider provider)
            : base(textViewAdapter, textView, provider)
        {
            Provider = provider;
            Serializer = new JsonSerializer();
            Serializer.Converters.Add(new JavaScriptDateTimeConverter());
            // Null members are written out rather than omitted, so missing parts of the state
            // still show in the dump.
            Serializer.NullValueHandling = NullValueHandling.Include;
            // Ignored entries cut parent links and text-buffer property bags. WithOnly keeps just
            // Name on Roslyn symbols. Conflicting entries are written under a name prefixed with
            // their property type's full name.
            Serializer.ContractResolver = new IgnorableSerializerContractResolver()
                .WithIgnored(typeof(DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes.DesignTimeContentNode), nameof(DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes.DesignTimeContentNode.DothtmlNode))
                .WithIgnored(typeof(DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes.DesignTimeTreeNode), nameof(DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes.DesignTimeTreeNode.Parent))
                .WithIgnored(typeof(DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlNode), nameof(DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlNode.ParentNode))
                .WithIgnored(typeof(DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes.DesignTimeBinding), nameof(DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes.DesignTimeBinding.Parent))
                .WithIgnored(typeof(ITextView), nameof(ITextView.Properties))
                .WithIgnored(typeof(Microsoft.VisualStudio.Text.ITextBuffer), nameof(Microsoft.VisualStudio.Text.ITextBuffer.Properties))
                .WithIgnored(typeof(Microsoft.VisualStudio.Text.ITextSnapshot), nameof(Microsoft.VisualStudio.Text.ITextSnapshot.TextBuffer))
                .WithOnly(typeof(Microsoft.CodeAnalysis.ISymbol), nameof(Microsoft.CodeAnalysis.ISymbol.Name))
                .WithOnly(typeof(Microsoft.CodeAnalysis.IFieldSymbol), nameof(Microsoft.CodeAnalysis.ISymbol.Name))
                .WithOnly(typeof(Microsoft.CodeAnalysis.IPropertySymbol), nameof(Microsoft.CodeAnalysis.ISymbol.Name))
                .WithOnly(typeof(Microsoft.CodeAnalysis.ITypeSymbol), nameof(Microsoft.CodeAnalysis.ISymbol.Name))
                .WithConflicting(typeof(Microsoft.CodeAnalysis.IFieldSymbol), nameof(Microsoft.CodeAnalysis.ISymbol.OriginalDefinition))
                .WithConflicting(typeof(Microsoft.CodeAnalysis.IPropertySymbol), nameof(Microsoft.CodeAnalysis.ISymbol.OriginalDefinition))
                .WithConflicting(typeof(Microsoft.CodeAnalysis.ISymbol), nameof(Microsoft.CodeAnalysis.ISymbol.OriginalDefinition))
                .WithConflicting(typeof(Microsoft.VisualStudio.Text.Projection.IProjectionSnapshot), nameof(Microsoft.VisualStudio.Text.Projection.IProjectionSnapshot.TextBuffer))
                .WithConflicting(typeof(Microsoft.VisualStudio.Text.Editor.IWpfTextView), nameof(Microsoft.VisualStudio.Text.Editor.IWpfTextView.TextViewLines));
        }

        protected override bool Execute(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            // The context is fetched fresh for each command, so a dump shows the view's state at
            // that moment.
            var context = Provider.ContextProvider.GetContext(TextView);
            TryWriteClass(context.Configuration, "Configuration");
            TryWriteClass(context.SyntaxTree, "SyntaxTree");
            // Any other cache implementation casts to null, so this file holds only a null value.
            TryWriteClass((context.ProcessedFilesCache as MarkupAnalysis.Caching.DotVVMProcessedFilesCache)?.GetValues(), "ProcessedFilesCache");
            TryWriteClass(context.Tokens, "Tokens");
            TryWriteClass(context.DesignTimeTree, "DesignTimeTree");

            // Loop ignoring is switched on only before the text buffer dump. On the first run the
            // five dumps above use the serializer's default loop handling, and the setting then
            // stays on Serializer for later runs.
            Serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            TryWriteClass(TextView.TextBuffer, "TextBuffer");
            // Returns false whatever the dumps did.
            return false;
        }

        /// <summary>
        /// Writes one object to a file named after the part plus a new GUID, such as
        /// DesignTimeTree-&lt;guid&gt;.json, so repeated snapshots never overwrite each other.
        /// </summary>
        void TryWriteClass(object content, string name)
        {
            try
            {
                using (var sw = new StreamWriter(Path.Combine(Provider.DotvvmEnvironmentPaths.DebugDumpPath, $"{name}-{Guid.NewGuid()}.json")))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    Serializer.Serialize(writer, content);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing folder or a serialization error, breaks into an
                // attached debugger or is otherwise logged, and the remaining dumps still run.
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                else
                    ex.Log();
            }
        }
    }
}
