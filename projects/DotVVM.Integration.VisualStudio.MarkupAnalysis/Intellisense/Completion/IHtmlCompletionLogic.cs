/*
 * Declares the completion lookups for dothtml editing: attribute names and values, element names,
 * and an element's special attributes.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    public interface IHtmlCompletionLogic
    {
        /// <summary>
        /// Besides the items, it reports through combineWithHtmlCompletions whether they are merged
        /// with HTML completions. throwException defaults to false.
        /// </summary>
        IEnumerable<HtmlCompletionLogic.CompletionInfo> GetAttributeNames(DothtmlEditorContext context, out bool combineWithHtmlCompletions, bool throwException = false);
        /// <summary>
        /// allowedTagsNames is a delegate, so the tag list is built only if the implementation
        /// invokes it.
        /// </summary>
        Task<IEnumerable<HtmlCompletionLogic.CompletionInfo>> GetAttributeValuesAsync(DothtmlEditorContext context, System.Func<IEnumerable<string>> allowedTagsNames);
        Task<IEnumerable<HtmlCompletionLogic.CompletionInfo>> GetElementNamesAsync(DothtmlEditorContext context);
        IEnumerable<string> GetSpecialAttributes(DothtmlFileContext context, DothtmlElementNode elementNode, IControlResolverMetadata controlMetadata);
        Task<bool> IsCarretOnHtmlAttributeAsync(DothtmlEditorContext context);
    }
}
