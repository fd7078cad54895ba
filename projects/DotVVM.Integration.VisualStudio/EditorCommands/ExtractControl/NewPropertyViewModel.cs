/*
 * View model for one property to be extracted into the new control. It holds the original binding
 * text, the Roslyn type, the binding result type name, the chosen name and the source range. A
 * name change is validated here, then the parent rechecks uniqueness across all sibling
 * properties. BindingReplacementExpression is derived from Name.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    public class NewPropertyViewModel : ValidatedObservableViewModel
    {
        /// <summary>
        /// Must be non-null, since the Name setter calls into it.
        /// </summary>
        public ExtractedControlViewModel Parent { get; }

        private string originalMarkupExpression;
        private ITypeSymbol type;
        private string bindingResultTypeName;
        private string name;
        private ITextRange originalRange;

        public NewPropertyViewModel(ExtractedControlViewModel parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Backed by the field originalMarkupExpression.
        /// </summary>
        public string DotvvmPropertyBindingText
        {
            get => originalMarkupExpression;
            set
            {
                if (originalMarkupExpression != value)
                {
                    originalMarkupExpression = value;
                    NotifyPropChange(nameof(DotvvmPropertyBindingText));
                }
            }
        }

        /// <summary>
        /// For example, Name "Title" gives "_control.Title". It is computed, so the Name setter
        /// raises its change notification.
        /// </summary>
        public string BindingReplacementExpression => "_control." + Name;

        public ITypeSymbol Type
        {
            get => type;
            set
            {
                if (type != value)
                {
                    type = value;
                    NotifyPropChange(nameof(Type));
                }
            }
        }

        public string BindingResultTypeName
        {
            get => bindingResultTypeName;
            set
            {
                if (bindingResultTypeName != value)
                {
                    bindingResultTypeName = value;
                    NotifyPropChange(nameof(BindingResultTypeName));
                }
            }
        }

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    ClearErrors(nameof(Name));

                    Validate<EmptyValidationRule, string>(name, nameof(Name));
                    Validate<IdentifierNameValidationRule, string>(name, nameof(Name));
                    // Duplicate-name errors are stored on the parent under NewPropertyInfos, not
                    // on this object.
                    Parent.ValidatePropertyUnique();

                    NotifyPropChange(nameof(Name));
                    NotifyPropChange(nameof(BindingReplacementExpression));
                }
            }
        }
        public ITextRange OriginalRange
        {
            get => originalRange;
            set
            {
                if (originalRange != value)
                {
                    originalRange = value;
                    NotifyPropChange(nameof(OriginalRange));
                }
            }
        }
    }
}
