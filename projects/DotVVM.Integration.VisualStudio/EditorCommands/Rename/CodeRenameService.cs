/*
 * Renames the dothtml references to a C# symbol. RenameAllReferencesAsync returns at once unless
 * the persistent environment configuration turns on renaming in dothtml files. Otherwise it asks
 * the reference finder for every location in the current solution, groups them by file path and
 * rewrites the files one by one. Each file gets its own undo context and its own editor from the
 * supplied factory. All replacements for one file go into a single text edit that is either
 * applied whole or cancelled.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Rename
{
    [Export]
    public class CodeRenameService
    {
        public IReferenceFinder ReferenceFinder { get; set; }
        public IUndoContextService UndoContextService { get; set; }
        public SVsServiceProvider ServiceProvider { get; set; }
        public IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; set; }

        [ImportingConstructor]
        public CodeRenameService(IReferenceFinder referenceFinder, IUndoContextService undoContextService, 
                                 SVsServiceProvider serviceProvider, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            this.ReferenceFinder = referenceFinder;
            this.UndoContextService = undoContextService;
            this.ServiceProvider = serviceProvider;
            this.EnvironmentConfigurationProvider = environmentConfigurationProvider;
        }

        /// <summary>
        /// The editorHandler factory receives the service provider, the file name and two flags;
        /// WriteFileChanges always passes true and then false for those flags.
        /// </summary>
        public async Task RenameAllReferencesAsync(Workspace workspace, ISymbol symbol, string newName, Func<SVsServiceProvider, string, bool, bool, IInvisibleEditor> editorHandler)
        {
            if (!EnvironmentConfigurationProvider.GetConfiguration().GetPersistent().UseRenamingInDothtmlFiles)
                return;

            // ToLookup groups the locations by FilePath, so a file with three matches becomes one
            // group of three and is opened only once.
            var foundLocations = (await ReferenceFinder.FindAsync(workspace.CurrentSolution, symbol)).ToLookup(l => l.FilePath, l => l);

            foreach (var group in foundLocations)
            {
                // Files are processed in sequence; an exception from one file stops the loop, and
                // files already written keep their changes.
                WriteFileChanges(group.Key, group.ToList(), newName, editorHandler);
            }
        }

        private void WriteFileChanges(string fileName, List<DothtmlReferenceLocation> locations, string newName, Func<SVsServiceProvider, string, bool, bool, IInvisibleEditor> editorHandler)
        {
            using (var undo = UndoContextService.Create("DotVVM Renaming operation"))
            {
                // The undo context is created before the editor and disposed after it, so every
                // change made through this editor falls inside that undo context.
                using (var editor = editorHandler.Invoke(ServiceProvider, fileName, true, false))
                {
                    var buffer = editor.TextBuffer.ThrowIfNotDothtmlBuffer();
                    var edit = buffer.CreateEdit();
                    try
                    {
                        foreach (var location in locations)
                        {
                            // Each location is checked against the buffer inside the try block, so
                            // one invalid location cancels all replacements queued for this file.
                            buffer.ThrowOnInvalidLocation(location);
                            edit.Replace(location.ToSpan(), newName);
                        }
                        edit.Apply();
                    }
                    catch (Exception)
                    {
                        // Cancel discards the pending replacements, and the rethrow passes the
                        // original exception on to the caller.
                        edit.Cancel();
                        throw;
                    }
                }
            }
        }
    }
}
