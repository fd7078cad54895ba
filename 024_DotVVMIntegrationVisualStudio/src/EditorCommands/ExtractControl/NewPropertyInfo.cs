/*
 * Describes one property proposed for the extracted control: the markup expression it replaces,
 * where that expression sits, its type, and a chosen name validated like the other names in the
 * dialog. NewPropertyInfoComparer orders these entries by where their original expression starts.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators;
using DotVVM.Framework.Compilation.Parser;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    public class NewPropertyInfo : ValidatedObservableViewModel
    {
        private string originalMarkupExpression;
        public string OriginalMarkupExpression
        {
            get => originalMarkupExpression;
            set
            {
                if (originalMarkupExpression != value)
                {
                    originalMarkupExpression = value;
                    NotifyPropChange();
                }
            }
        }

        /// <summary>
        /// Derived from Name; for example, Name Title gives _control.Title. It has no backing
        /// field, so the Name setter raises its change notification too.
        /// </summary>
        public string NewBindingExpression => $"_control.{Name}";

        private ITypeSymbol type;
        public ITypeSymbol Type
        {
            get => type;
            set
            {
                if (type != value)
                {
                    type = value;
                    NotifyPropChange();
                }
            }
        }

        private string bindingResultTypeName;
        public string BindingResultTypeName
        {
            get => bindingResultTypeName;
            set
            {
                if (bindingResultTypeName != value)
                {
                    bindingResultTypeName = value;
                    NotifyPropChange();
                }
            }
        }

        #region Name
        private string name;
        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    // Errors are filed under Name through CallerMemberName and cleared before both
                    // rules run again.
                    ClearErrors();
                    Validate<EmptyValidationRule, string>(name);
                    Validate<IdentifierNameValidationRule, string>(name);
                    NotifyPropChange();
                    // Without this second notification, bindings to NewBindingExpression would
                    // keep showing the old name.
                    NotifyPropChange(nameof(NewBindingExpression));
                }
            }
        }
        #endregion

        #region ITextRange

        private ITextRange originalRange;
        public ITextRange OriginalRange
        {
            get => originalRange;
            set
            {
                if (originalRange != value)
                {
                    originalRange = value;
                    NotifyPropChange();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Both entries need OriginalRange set. For example, starts of 40 and 12 put the entry at 12
    /// first, and equal starts compare as equal.
    /// </summary>
    public class NewPropertyInfoComparer : IComparer<NewPropertyInfo>
    {
        public int Compare(NewPropertyInfo x, NewPropertyInfo y)
            => x.OriginalRange.StartPosition.CompareTo(y.OriginalRange.StartPosition);
    }
}
