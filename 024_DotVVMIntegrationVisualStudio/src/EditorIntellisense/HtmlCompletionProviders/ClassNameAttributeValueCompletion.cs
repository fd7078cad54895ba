/*
 * For attributes whose name ends with "CssClass" in any letter case, such as "CssClass" or
 * "InvalidCssClass", the editor's class-attribute completion providers are asked for entries.
 * Their entries are appended to the existing list without clearing it, so CSS class names are
 * offered as in an HTML class attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.Html.Editor.Completion;
using Microsoft.Html.Editor.Completion.Def;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    [ContentType("dothtml")]
    [HtmlCompletionFilter("Values")]
    [Export(typeof(IHtmlCompletionListFilter))]
    public class ClassNameAttributeValueCompletion : IHtmlCompletionListFilter
    {
        public void FilterCompletionList(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            if (context.Attribute.Name.EndsWith("CssClass", StringComparison.OrdinalIgnoreCase))
            {
                var items =
                    context.Document.CompletionEngine.GetClassAttributeCompletionProviders()
                        .Where(c => (object)c != this && c.GetType() != typeof(AttributeValueCompletion))
                        .SelectMany(c => c.GetEntries(context))
                        .ToList();
                completions.AddRange(items);
            }
        }
    }
}
