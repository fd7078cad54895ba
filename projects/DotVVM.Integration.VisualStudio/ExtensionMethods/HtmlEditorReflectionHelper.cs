/*
 * Calls the HTML completion engine's attribute-provider lookup by reflection to get the completion
 * providers for the class attribute.
 */
using System.Collections.Generic;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Engine;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class HtmlEditorReflectionHelper
    {
        public static IEnumerable<IHtmlCompletionListProvider> GetClassAttributeCompletionProviders(this HtmlCompletionEngine engine)
        {
            // Invokes GetAttributeCompletionProviders on the engine by name and casts the result;
            // a non-null result of another type throws InvalidCastException here.
            return (IEnumerable<IHtmlCompletionListProvider>)ReflectionHelper.InvokeMethod(engine, "GetAttributeCompletionProviders", "Values", "", "class");
        }
    }
}
