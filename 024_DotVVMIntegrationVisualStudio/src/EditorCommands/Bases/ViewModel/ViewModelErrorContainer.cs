/*
 * Collects validation messages as a list per property name for a view model.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel
{
    public class ViewModelErrorContainer
    {
        private Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        public IReadOnlyList<string> GetErrors(string property)
        {
            return errors.GetValueOrDefault(property);
        }
        
        /// <summary>
        /// True only if at least one property has a non-empty list; properties emptied by
        /// ClearErrors keep their key but do not count.
        /// </summary>
        public bool HasErrors => errors.Any(e => e.Value?.Any()??false);

        public void AddError(string property, string message)
        {
            // The first message for a property creates its list, and later messages append in the
            // order they are added.
            if (errors.ContainsKey(property))
                errors[property].Add(message);
            else
            {
                errors[property] = new List<string>();
                errors[property].Add(message);
            }
        }

        public void ClearErrors(string property)
        {
            // Empties the list but keeps the key; an unknown property is ignored.
            if (errors.ContainsKey(property))
                errors[property].Clear();
        }
    }
}
