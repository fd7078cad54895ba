/*
 * Dumps the DotVVM completion context of the current dothtml view, and the view's text buffer,
 * into JSON files under the debug dump directory when its command runs. The constructor sets up
 * one shared serializer. Its contract resolver drops back-references, keeps only Name on Roslyn
 * symbols, and renames properties whose names clash. ExecuteAsync first gets the context and
 * creates the directory, then writes each part through TryWriteClass. That method puts each part
 * in its own file and swallows its own failure, so one bad part doesn't stop the others.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace DotVVM.Integration.VisualStudio.EditorCommands.DebugSnapshot
{
    public class DebugSnapshotCommandHandler : BaseCommandTarget
    {
        public override Guid CommandGroupId => new Guid("9b529dc2-a902-4eea-9dce-9e348551aba6");
        /// <summary>
        /// Only this one id is registered for the group above.
        /// </summary>
        public override uint[] CommandIds => new[] { 776u };

        public DebugSnapshotProvider Provider { get; private set; }
        public JsonSerializer Serializer { get; set; }

        public DebugSnapshotCommandHandler(IVsTextView textViewAdapter, ITextView textView, DebugSnapshotProvider provider)
            : base(textViewAdapter, textView, provider)
        {
            Provider = provider;
            Serializer = new JsonSerializer();
            // Null members are written out instead of dropped, so the dump shows which context
            // parts were empty.
            Serializer.Converters.Add(new JavaScriptDateTimeConverter());
            Serializer.NullValueHandling = NullValueHandling.Include;
            // Ignored and whitelisted rules also reach types that derive from or implement the
            // listed types, because the resolver walks base types and interfaces. Renaming for
            // conflicting entries matches only the exact declaring type. Rules must be in place
            // before the first Serialize call, since the resolver caches each type's contract once
            // it is built.
            Serializer.ContractResolver = new IgnorableSerializerContractResolver()
                .WithIgnored(typeof(DesignTimeContentNode), "DothtmlNode")
                .WithIgnored(typeof(DesignTimeTreeNode), "Parent")
                .WithIgnored(typeof(DothtmlNode), "ParentNode")
                .WithIgnored(typeof(DesignTimeBinding), "Parent")
                .WithIgnored(typeof(ITextView), "Properties")
                .WithIgnored(typeof(ITextBuffer), "Properties")
                .WithIgnored(typeof(ITextSnapshot), "TextBuffer")
                .WithOnly(typeof(ISymbol), nameof(ISymbol.Name))
                .WithOnly(typeof(IFieldSymbol), nameof(IFieldSymbol.Name))
                .WithOnly(typeof(IPropertySymbol), nameof(IPropertySymbol.Name))
                .WithOnly(typeof(ITypeSymbol), nameof(ITypeSymbol.Name))
                .WithConflicting(typeof(IFieldSymbol), nameof(IFieldSymbol.OriginalDefinition))
                .WithConflicting(typeof(IPropertySymbol), nameof(IPropertySymbol.OriginalDefinition))
                .WithConflicting(typeof(ISymbol), nameof(ISymbol.OriginalDefinition))
                .WithConflicting(typeof(Microsoft.VisualStudio.Text.Projection.IProjectionSnapshot), nameof(Microsoft.VisualStudio.Text.Projection.IProjectionSnapshot.TextBuffer))
                .WithConflicting(typeof(IWpfTextView), nameof(IWpfTextView.TextViewLines));
        }

        protected override async Task<bool> ExecuteAsync(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            // The context is awaited before anything is written, so all dumps in one run describe
            // the same state.
            var context = await Provider.ContextProvider.GetContextAsync(TextView);
            // Does nothing if the directory already exists.
            Directory.CreateDirectory(Provider.DotvvmEnvironmentPaths.DebugDumpPath);

            TryWriteClass(context.Configuration, nameof(context.Configuration));
            TryWriteClass(context.SyntaxTree, nameof(context.SyntaxTree));
            // If the cache is not a DotVVMProcessedFilesCache, the cast gives null and a file
            // holding only null is written.
            TryWriteClass((context.ProcessedFilesCache as DotVVMProcessedFilesCache)?.GetValues(), nameof(context.ProcessedFilesCache));
            TryWriteClass(context.Tokens, nameof(context.Tokens));
            TryWriteClass(context.DesignTimeTree, nameof(context.DesignTimeTree));

            // The dumps above still use the default loop handling, so a reference loop in them
            // throws and is caught in TryWriteClass. This setting stays on the shared serializer,
            // so later runs ignore loops in every dump.
            Serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            TryWriteClass(TextView.TextBuffer, nameof(TextView.TextBuffer));

            return false;
        }

        /// <summary>
        /// Writes one object to "&lt;name&gt;-&lt;new guid&gt;.json" in the dump directory, so
        /// earlier dumps are not overwritten.
        /// </summary>
        private void TryWriteClass(object content, string name)
        {
            try
            {
                using (var sw = new StreamWriter(Path.Combine(Provider.DotvvmEnvironmentPaths.DebugDumpPath, $"{name}-{Guid.NewGuid()}.json")))
                {
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        Serializer.Serialize(writer, content);
                    }
                }
            }
            catch (Exception e)
            {
                // With a debugger attached, execution pauses here and nothing is logged. Otherwise
                // the exception is logged. In both cases it is swallowed, so the caller goes on to
                // the next dump.
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                else
                {
                    e.Log();
                }
            }
        }
    }
}
