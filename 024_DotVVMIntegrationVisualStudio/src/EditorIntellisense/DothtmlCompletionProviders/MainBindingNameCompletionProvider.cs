/*
 * Suggests binding names at the start of a binding expression and ranks them by context. It reads
 * the design-time tree to decide whether the file is a page, and it checks whether the property
 * being bound has a delegate type. Two fixed lists of three names each are built, one
 * command-style and one value-style. The list that fits the property type is raised by 10 so it
 * sorts above the other. All six names are returned every time; only their priorities change.
 */
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.UITestingHelper;
using DotvvmWeb.WebApi.Models;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [BindingCompletionProvider(DothtmlCompletionType.BindingName)]
    public class MainBindingNameCompletionProvider : IDothtmlCompletionProvider
    {
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.BindingName;

        /// <summary>
        /// This holder is mutable so priorities can be bumped in place after the lists are built.
        /// </summary>
        private class BindingName
        {
            public int Priority { get; set; }
            public string Name { get; set; }
        }

        public IEnumerable<SimpleDothtmlCompletion> GetEntries(DothtmlCompletionContext context)
        {
            var designTimeTree = context.DesignTimeTree;
            // If there is no tree or no root, the file is treated as a page, which lowers the
            // control-scoped names.
            var isPage = designTimeTree?.Root?.IsFilePage() ?? true;

            var currentDesignTimeBinding = context.GetCurrentDesignTimeBinding();
            // Any missing link in the chain yields false, so value-style names are favored. That
            // covers no current binding, a parent that is not a property binding, or no property
            // or type.
            var isDelegate = currentDesignTimeBinding?.Parent?.As<DesignTimePropertyBinding>()?.Property?.PropertyType?.IsAssignableTo(typeof(Delegate)) ?? false;

            var commandBindingNames = new List<BindingName>()
            {
                new BindingName() { Name = "command", Priority = 3 },
                new BindingName() { Name = "staticCommand", Priority = 1 },
                new BindingName() { Name = "controlCommand", Priority = isPage ? 0 : 2 }
            };
            var normalBindingNames = new List<BindingName>()
            {
                new BindingName() { Name = "value", Priority = 3 },
                new BindingName() { Name = "resource", Priority = 1 },
                new BindingName() { Name = "controlProperty", Priority = isPage ? 0 : 2 }
            };
            // Worked example for a non-page file bound to a delegate property. The result is
            // command 13, controlCommand 12, staticCommand 11, value 3, controlProperty 2,
            // resource 1.
            if (isDelegate)
            {
                commandBindingNames.ForEach(n => { n.Priority += 10; });
            }
            else
            {
                normalBindingNames.ForEach(n => { n.Priority += 10; });
            }
            var glyph = context.GlyphService.GetGlyph(Microsoft.VisualStudio.Language.Intellisense.StandardGlyphGroup.GlyphKeyword, Microsoft.VisualStudio.Language.Intellisense.StandardGlyphItem.GlyphItemPublic);
            // The insertion text appends ": " so the expression can be typed straight after the
            // name. Each item's priority is passed as the last argument.
            return (normalBindingNames.Concat(commandBindingNames).Select(b => new SimpleDothtmlCompletion(b.Name, b.Name + ": ", glyph, context.CompletionSession, 0, true, b.Priority)));
        }

        public void OnWorkspaceChanged()
        {
        }
    }
}
