/*
 * Extension methods that store typed values in a completion item's property bag and read them
 * back, under the string keys held in the static fields.
 */
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    public static class CompletionProperties
    {
        public static string PriorityProperty = "Property";

        public static string DescriptionProperty = "Description";

        public static string CompleteParenthesesProperty = "CompleteParentheses";

        public static string RetriggerIntellisenseProperty = "RetriggerIntellisense";

        public static T GetProperty<T>(this CompletionItem item, string propertyName)
        {
            // A missing key yields default(T), e.g. null for strings and false for bool, instead
            // of failing.
            if (!item.Properties.ContainsProperty(propertyName))
            {
                return default;
            }

            // The cast fails at run time if the stored value is not a T.
            return (T)item.Properties.GetProperty(propertyName);
        }

        public static void AddProperty<T>(this CompletionItem item, string propertyName, T value)
        {
            item.Properties.AddProperty(propertyName, value);
        }
    }
}
