/*
 * Describes a view-model property node: name, type and value text, expand and visibility state,
 * option display, and filtering by a criteria string.
 */
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel
{
    public interface IViewModelProperty
    {
        string Name { get; set; }

        string Type { get; }

        string Value { get; }

        bool IsExpanded { get; set; }

        bool IsVisible { get; set; }

        void Expand();

        void Collapse();

        void MakeVisible();

        void ApplyCriteria(string criteria, Stack<IViewModelProperty> ancestors);

        /// <summary>
        /// Returns a yes-or-no match for this property alone, unlike ApplyCriteria, which also
        /// receives a stack of ancestors.
        /// </summary>
        bool MatchesCriteria(string criteria);

        void ShowOptions();

        void HideOptions();
    }
}
