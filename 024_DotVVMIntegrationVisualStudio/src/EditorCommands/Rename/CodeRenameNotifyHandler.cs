/*
 * Carries C# symbol renames into dothtml markup. CodeRenameNotifyHandler is told before a global
 * rename in C# code and hands the symbol and new name to CodeRenameService, with a factory that
 * opens each target file in an InvisibleEditorHandler. When the persistent configuration enables
 * dothtml renaming, the service finds the dothtml references to the symbol, groups them by file,
 * and rewrites each file in one text edit inside its own undo context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Rename
{
    [Export(typeof(IRefactorNotifyServiceProxy))]
    [ContentType("CSharp")]
    public class CodeRenameNotifyHandler : IRefactorNotifyServiceProxy
    {
        [Import]
        public CodeRenameService RenameService { get; set; }

        public void BeforeGlobalSymbolRenamed(Workspace workspace, ISymbol symbol, string newName)
        {
            try
            {
                // The factory opens files without a visible window; WriteFileChanges calls it with
                // needsSave true and needsUndoDisabled false.
                RenameService.RenameAllReferences(workspace, symbol, newName, (serviceProvider, fileName, needsSave, needsUndoDisabled) => new InvisibleEditorHandler((IServiceProvider)serviceProvider, fileName, needsSave, needsUndoDisabled));
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the C# rename continues even if markup
                // updates stop partway; files already rewritten keep their changes.
                ex.Log();
            }
        }
    }

    [Export]
    public class CodeRenameService
    {
        public IReferenceFinder ReferenceFinder { get; set; }
        public IUndoContextService UndoContextService { get; set; }
        public SVsServiceProvider ServiceProvider { get; set; }

        public DotVVM.Integration.VisualStudio.Configuration.Environment.IEnvironmentConfigurationProvider EnvironmentConfigurationProvider
        {
            get; set;
        }

        [ImportingConstructor]
        public CodeRenameService(IReferenceFinder referenceFinder, IUndoContextService undoContextService, SVsServiceProvider serviceProvider, DotVVM.Integration.VisualStudio.Configuration.Environment.IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            ReferenceFinder = referenceFinder;
            UndoContextService = undoContextService;
            ServiceProvider = serviceProvider;
            EnvironmentConfigurationProvider = environmentConfigurationProvider;
        }

        public void RenameAllReferences(Workspace workspace, ISymbol symbol, string newName, Func<SVsServiceProvider, string, bool, bool, IInvisibleEditor> editorHandler)
        {
            // The setting is read on each rename; when it is off nothing is searched or changed.
            if (!EnvironmentConfigurationProvider.GetConfiguration().GetPersistent().UseRenamingInDothtmlFiles) return;
            // ToLookup groups locations by file path, so three references in one view and one in
            // another give two groups and two editor sessions.
            var dothtmlFileReferences = ReferenceFinder.Find(workspace.CurrentSolution, symbol).ToLookup(l => l.FilePath, l => l);
            foreach (var fileReference in dothtmlFileReferences)
            {
                // An exception in one file propagates out and leaves the remaining groups
                // unprocessed.
                WriteFileChanges(fileReference.Key, fileReference.ToList(), newName, editorHandler);
            }
        }

        private void WriteFileChanges(string fileName, List<DothtmlReferenceLocation> locations, string newName, Func<SVsServiceProvider, string, bool, bool, IInvisibleEditor> editorHandler)
        {
            // The editor is disposed before the undo context, as nested using blocks unwind in
            // reverse order.
            using (UndoContextService.Create("DotVVM Renaming operation"))
            using (var editor = editorHandler(ServiceProvider, fileName, true, false))
            {
                var currentBuffer = editor.TextBuffer.ThrowIfNotDothtmlBuffer();
                // All replacements go into one ITextEdit, whose spans refer to the snapshot at
                // creation; with references at offsets 10 and 40 and a name three characters
                // longer, the second span needs no shift for the first.
                var edit = currentBuffer.CreateEdit();
                try
                {
                    foreach (var location in locations)
                    {
                        // A location that does not fit the buffer throws, which cancels the whole
                        // edit below, so no partial rename of this file is applied.
                        currentBuffer.ThrowOnInvalidLocation(location);
                        edit.Replace(location.ToSpan(), newName);
                    }
                    edit.Apply();
                }
                catch (Exception)
                {
                    edit.Cancel();
                    // Rethrows after cancelling so the caller sees the failure.
                    throw;
                }
            }

        }
    }
}
