/*
 * Defines validation rules that return a validity flag with error info, plus a variant that
 * carries settable extra data of a second type.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    public interface IValidationRule<TValue>
    {
        (bool IsValid, ViewModelErrorInfo ErrorMsg) Validate(TValue value);
    }

    public interface IValidationRule<TValue, TData> : IValidationRule<TValue>
    {
        TData Data { get; set; }
    }
}
