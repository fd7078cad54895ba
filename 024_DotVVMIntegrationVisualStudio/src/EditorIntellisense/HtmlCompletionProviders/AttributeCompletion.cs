/*
 * Replaces the HTML editor's attribute suggestions in dothtml documents with control attributes
 * from the completion logic, then may append the editor's own HTML attributes after them. When the
 * completion context reports a problem, the default list is left untouched. Control attribute
 * names are collected case-insensitively. Any default HTML attribute whose name matches one of
 * them is relabelled and prefixed so both versions can be told apart. Each control item can insert
 * a value stub. Its icon depends on whether the property is a delegate, on its priority and on
 * whether its name contains a dot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion.HtmlCompletion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.MarkupParser;
using Microsoft.Html.Editor.Completion;
using Microsoft.Html.Editor.Completion.Def;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Editor.Completion;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlCompletionProviders
{
    [ContentType("dothtml")]
    [HtmlCompletionFilter("Attributes")]
    [Export(typeof (IHtmlCompletionListFilter))]
    public class AttributeCompletion : IHtmlCompletionListFilter
    {
        private readonly DothtmlCompletionContextProvider dotvvmContextProvider;
        private readonly IHtmlCompletionLogic htmlCompletionLogic;
        private readonly IGlyphService glyphService;

        [ImportingConstructor]
        public AttributeCompletion(DothtmlCompletionContextProvider dotvvmContextProvider,
            IHtmlCompletionLogic htmlCompletionLogic, IGlyphService glyphService)
        {
            this.dotvvmContextProvider = dotvvmContextProvider;
            this.htmlCompletionLogic = htmlCompletionLogic;
            this.glyphService = glyphService;
        }

        public void FilterCompletionList(IList<HtmlCompletion> completions, HtmlCompletionContext context)
        {
            bool allowHtmlAttributes = true;
            // The dothtml context is looked up from the completion session; every later step
            // depends on it being usable.
            var dothtmlContext = dotvvmContextProvider.GetContext(context.Session);

            if (!dothtmlContext.IsEverythingOk) return;
            // GetAttributeNames runs immediately and sets allowHtmlAttributes, but the projection
            // to completion items stays lazy until the foreach below enumerates it.
            var completionExpressions = CreateCompletionItems(context, dothtmlContext, out allowHtmlAttributes);

            // The defaults are copied before Clear because Clear empties this same list. Without
            // the copy, the HTML attributes could not be appended back.
            var defaultItems = completions.ToArray();
            completions.Clear();
            // Case-insensitive, so a control attribute "Visible" also hides a plain "visible"
            // under its own name.
            var attributeNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in completionExpressions)
            {
                completions.Add(item);
                attributeNames.Add(item.DisplayText);
            }

            // When the logic forbids HTML attributes, only the control attributes remain.
            if (allowHtmlAttributes)
            {
                foreach (var htmlAttribute in defaultItems)
                {
                    // A plain HTML attribute sharing a name with a control attribute is inserted
                    // with the "html:" prefix; the caret offset counts back from the end of the
                    // insertion, so it stays in the same spot.
                    if (attributeNames.Contains(htmlAttribute.DisplayText))
                    {
                        // For example, a default "id" clashing with a control's "ID" is shown as
                        // "id (html)" and inserts "html:id".
                        htmlAttribute.DisplayText += " (html)"; //mark it as HTML
                        htmlAttribute.InsertionText = "html:" + htmlAttribute.InsertionText;
                    }
                    completions.Add(htmlAttribute);
                }
            }
        }

        private IEnumerable<HtmlCompletion> CreateCompletionItems(HtmlCompletionContext htmlContext,
            DothtmlCompletionContext dothtmlContext, out bool allowHtmlAttributes)
        {
            return
                htmlCompletionLogic.GetAttributeNames(dothtmlContext, out allowHtmlAttributes, false)
                    .Select(r => CreateSimpleHtmlCompletion(dothtmlContext, r));
        }

        private SimpleHtmlCompletion CreateSimpleHtmlCompletion(DothtmlCompletionContext dothtmlContext,
            HtmlCompletionLogic.CompletionInfo completionInfo)
        {
            // With value marks, an attribute "Text" inserts Text="" and passes 2 as the offset.
            // Without them, it inserts just "Text" with offset 0.
            int offset = completionInfo.AppendValueMarks ? 2 : 0;
            string valueMarks = completionInfo.AppendValueMarks ? "=\"\"" : "";
            // The sorting priority is the logic's priority shifted up by 5.
            return new SimpleHtmlCompletion(completionInfo.Text, completionInfo.GetDescription(),
                completionInfo.Text + valueMarks, GetCompletionGlyph(completionInfo),
                dothtmlContext.CompletionSession, offset, completionInfo.AppendValueMarks)
            {
                SortingPriority = completionInfo.Priority + 5
            };
        }

        private System.Windows.Media.ImageSource GetCompletionGlyph(HtmlCompletionLogic.CompletionInfo completion)
        {
            // The group is Event when the property type is assignable to Delegate, and Property
            // otherwise. The item is Friend above priority 100, Shortcut for names containing a
            // dot, and Public otherwise.
            return this.glyphService.GetGlyph(completion.PropertyDescriptor?.PropertyType?.IsAssignableTo(typeof(System.Delegate)) == true
                ? StandardGlyphGroup.GlyphGroupEvent
                : StandardGlyphGroup.GlyphGroupProperty,
                    completion.Priority > 100
                    ? StandardGlyphItem.GlyphItemFriend
                    : completion.Text.Contains(".")
                        ? StandardGlyphItem.GlyphItemShortcut
                        : StandardGlyphItem.GlyphItemPublic);
        }
    }
}
