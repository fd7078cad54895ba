/*
 * Adds INotifyDataErrorInfo to PropertyChangedBase by keeping error messages per property in a
 * ViewModelErrorContainer. Derived setters call ClearErrors and then one or more Validate calls,
 * each keyed by the calling property's name. HasErrors and GetErrors read the same container.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators;
using System;
using System.Runtime.CompilerServices;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel
{
    public abstract class ValidatedObservableViewModel : PropertyChangedBase, System.ComponentModel.INotifyDataErrorInfo
    {
        readonly ViewModelErrorContainer viewModelErrorContainer = new ViewModelErrorContainer();

        protected void ClearErrors([CallerMemberName]
                                 string property = null)
                                 => viewModelErrorContainer.ClearErrors(property);

        /// <summary>
        /// Builds a fresh TRule for each call. If the first item of its result is false, the second
        /// item is recorded as the property's message, so several calls for one property add up
        /// their messages.
        /// </summary>
        protected bool Validate<TRule, TValue>(TValue value, [CallerMemberName]
                                               string property = null)
            where TRule : class, IValidationRule<TValue>, new()
        {
            // A null value fails here without recording any message, so HasErrors does not count
            // it.
            if (value is null)
                return false;

            var validationResult = new TRule().Validate(value);

            if (!validationResult.Item1)
                viewModelErrorContainer.AddError(property, validationResult.Item2);
            return validationResult.Item1;
        }

        public bool HasErrors => viewModelErrorContainer.HasErrors;

        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        public System.Collections.Generic.IEnumerable<string> GetErrors(string propertyName)
            => viewModelErrorContainer.GetErrors(propertyName);

        System.Collections.IEnumerable System.ComponentModel.INotifyDataErrorInfo.GetErrors(string propertyName)
            => GetErrors(propertyName);
    }
}
