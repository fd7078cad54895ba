/*
 * Keeps validation errors for each property, keyed by error Id. Adding an error with the same Id
 * overwrites the earlier one. Clearing either removes one Id or empties the property's entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel
{
    public class ViewModelErrorContainer
    {
        private Dictionary<string, Dictionary<Guid, ViewModelErrorInfo>> propertyErrorMap = new Dictionary<string, Dictionary<Guid, ViewModelErrorInfo>>();

        public IReadOnlyList<string> GetErrors(string property)
        {
            var errors = propertyErrorMap.GetValueOrDefault(property);
            // Returns null rather than an empty list when the lookup yields null. A property whose
            // errors were cleared returns an empty list.
            return errors?.Select(e => e.Value.Message).ToList();
        }

        public bool HasErrors
        {
            // A property whose inner dictionary has been emptied counts as having no errors, even
            // though its key remains in the map.
            get { return propertyErrorMap.Any(e => (e.Value ?? Enumerable.Empty<KeyValuePair<Guid, ViewModelErrorInfo>>()).Any()); }
        }

        public void AddError(string property, ViewModelErrorInfo error)
        {
            if (propertyErrorMap.ContainsKey(property))
            {
                // Assigning by index replaces any existing error with the same Id instead of
                // throwing.
                propertyErrorMap[property][error.Id] = error;
            }
            else
            {
                propertyErrorMap[property] = new Dictionary<Guid, ViewModelErrorInfo>();
                propertyErrorMap[property].Add(error.Id, error);
            }
        }

        public void ClearErrors(string property, Guid? id = null)
        {
            if (propertyErrorMap.ContainsKey(property))
            {
                if (id != null)
                {
                    propertyErrorMap[property].Remove(id.Value);
                }
                else
                {
                    // Empties the property's errors but keeps its key, so a later AddError takes
                    // the branch that writes into the existing dictionary.
                    propertyErrorMap[property].Clear();
                }
            }
        }
    }
}
