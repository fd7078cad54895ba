/*
 * Produces completion entries for dothtml markup: attribute names, attribute values and element
 * names from an editor context, plus special attribute names for a given element and its control
 * metadata.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    public interface IHtmlCompletionLogic
	{
		/// <summary>
		/// Also returns, through combineWithHtmlCompletions, whether to merge with HTML
		/// completions; throwException defaults to false.
		/// </summary>
		IEnumerable<HtmlCompletionLogic.CompletionInfo> GetAttributeNames(DothtmlEditorContext context, out bool combineWithHtmlCompletions, bool throwException = false);
		/// <summary>
		/// Receives the allowed tag names as a callback rather than as a ready list.
		/// </summary>
		IEnumerable<HtmlCompletionLogic.CompletionInfo> GetAttributeValues(DothtmlEditorContext context, Func<IEnumerable<string>> allowedTagsNames);
		IEnumerable<HtmlCompletionLogic.CompletionInfo> GetElementNames(DothtmlEditorContext context);
		IEnumerable<string> GetSpecialAttributes(DothtmlFileContext context, DothtmlElementNode elementNode, IControlResolverMetadata controlMetadata);
		bool IsCarretOnHtmlAttribute(DothtmlEditorContext context);
	}
}
