/*
 * Completes the value of the masterPage directive. It asks the project system for the relative
 * paths of all DotVVM files and keeps those ending in ".dotmaster". Each kept path becomes an item
 * with an HTML-file icon. The path serves as both the display text and the inserted text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using DotVVM.Integration.VisualStudio.Resources;
using Microsoft.VisualStudio.Core.Imaging;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text.Adornments;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue, "masterPage")]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class MasterPageDirectiveCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        private IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public MasterPageDirectiveCompletionProvider(IProjectSystemService projectSystemService)
        {
            this.projectSystemService = projectSystemService;
        }

        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        public async Task<IEnumerable<CompletionItem>> GetEntriesAsync(DothtmlCompletionContext context, IAsyncCompletionSource completionSource)
        {
            var dotvvmFilesPaths = await projectSystemService.GetAllDotvvmFileRelativePaths();

            // The single-argument EndsWith is case-sensitive, so for example "Site.DotMaster" is
            // not matched.
            return dotvvmFilesPaths.Where(s => s.EndsWith(".dotmaster"))
                .ToArray()
                .Select(d => new CompletionItem(d, completionSource, new ImageElement(KnownMonikers.HTMLFile.ToImageId())))
                .ToList();
        }

        /// <summary>
        /// No cached project data is held, so a workspace change needs no action here.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }
    }
}
