/*
 * For attributes whose name ends in "CssClass", compared case-insensitively so "RowCssClass"
 * matches, appends the entries that the document's class-attribute completion providers offer. Any
 * other attribute name leaves the list unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Shared.Editor.Completion;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    [Export(typeof(IHtmlCompletionListFilter))]
    [ContentType("dothtml")]
    [HtmlCompletionFilter("Values")]
    public class ClassNameAttributeValueCompletion : IHtmlCompletionListFilter
    {
        public void FilterCompletionList(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            if (context.Attribute.Name.EndsWith("CssClass", StringComparison.OrdinalIgnoreCase))
            {
                // This filter and AttributeValueCompletion are excluded from the providers asked,
                // and entries from all remaining providers are flattened into one list.
                var all = context.Document.CompletionEngine.GetClassAttributeCompletionProviders()
                    .Where(c => c != this && c.GetType() != typeof(AttributeValueCompletion)).SelectMany(c => c.GetEntries(context)).ToList();

                completions.AddRange(all);
            }
        }
    }
}
