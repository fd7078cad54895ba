/*
 * Calls the completion engine's GetAttributeCompletionProviders method by reflection to get the
 * providers that supply values for the HTML class attribute.
 */
using System.Collections.Generic;
using Microsoft.Html.Editor.Completion.Def;
using Microsoft.Html.Editor.Completion.Engine;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class HtmlEditorReflectionHelper
    {
        public static IEnumerable<IHtmlCompletionListProvider> GetClassAttributeCompletionProviders(this HtmlCompletionEngine engine)
        {
            // The arguments are passed through unchanged. The result is cast directly, so any
            // other returned type throws InvalidCastException.
            return (IEnumerable<IHtmlCompletionListProvider>)MarkupAnalysis.Utils.ReflectionHelper.InvokeMethod(engine, "GetAttributeCompletionProviders", new object[] { "Values", "", "class" });
        }
    }
}
