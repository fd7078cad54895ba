/*
 * Serves as the base view model that exposes validation errors to WPF through
 * INotifyDataErrorInfo. Errors are stored per property in a ViewModelErrorContainer. The Validate
 * helpers create a rule, run it, and record any error under the calling property's name.
 * ErrorsChanged is raised only by OnErrorsChanged, so a derived class must call it after
 * validating or clearing. Otherwise the bound UI does not refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel
{
    public abstract class ValidatedObservableViewModel : PropertyChangedBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// Holds every recorded error, keyed first by property name and then by error Id.
        /// </summary>
        private readonly ViewModelErrorContainer viewModelErrorContainer = new ViewModelErrorContainer();

        /// <summary>
        /// Defaults to the calling property. A null errorId removes all of that property's errors,
        /// and a specific Id removes just that one error.
        /// </summary>
        protected void ClearErrors([CallerMemberName] string property = null, Guid? errorId = null)
        {
            viewModelErrorContainer.ClearErrors(property, errorId);
        }

        /// <summary>
        /// Creates a new rule instance on every call. Errors are only added here, so callers clear
        /// stale errors first.
        /// </summary>
        protected bool Validate<TRule, TValue>(TValue value, [CallerMemberName] string property = null)
            where TRule : class, IValidationRule<TValue>, new()
        {
            // A null value makes the method return false without recording any error. For value
            // types this check never succeeds.
            if (value == null)
            {
                return false;
            }

            var result = new TRule().Validate(value);
            var (isValid, error) = result;
            if (!isValid)
            {
                // Errors are stored by their Id, so repeating the same failure replaces the entry
                // instead of duplicating it.
                viewModelErrorContainer.AddError(property, error);
            }

            return isValid;
        }

        protected bool Validate<TRule, TValue, TData>(TValue value, TData data, [CallerMemberName] string property = null)
            where TRule : class, IValidationRule<TValue, TData>, new()
        {
            if (value == null)
            {
                return false;
            }

            // The comparison data is assigned before Validate runs, because rules such as
            // NameUniqueValidationRule read Data inside Validate.
            var rule = new TRule { Data = data };
            var result = rule.Validate(value);
            var (isValid, error) = result;
            if (!isValid)
            {
                viewModelErrorContainer.AddError(property, error);
            }

            return isValid;
        }

        public bool HasErrors => viewModelErrorContainer.HasErrors;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable<string> GetErrors(string propertyName)
        {
            return viewModelErrorContainer.GetErrors(propertyName);
        }

        /// <summary>
        /// The explicit interface implementation returns the same strings as the public typed
        /// overload.
        /// </summary>
        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
        {
            return GetErrors(propertyName);
        }

        protected void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
