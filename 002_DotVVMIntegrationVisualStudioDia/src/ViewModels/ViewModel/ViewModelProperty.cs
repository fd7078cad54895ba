/*
 * Holds one property node of a view model tree: its name, type and value as strings, plus
 * visibility and expansion flags. Those flags raise change notifications only when their value
 * actually changes. Filtering is driven from outside: a caller walks the tree and passes the stack
 * of ancestors, and ApplyCriteria shows matching nodes along with their ancestors while hiding
 * non-matches.
 */
using System;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.Common.Extensions;

namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel
{
    public class ViewModelProperty : BaseViewModel, IViewModelProperty
    {
        private bool isVisible = true;
        private bool isExpanded = false;

        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible == value) return;
                isVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        public void Expand()
        {
            IsExpanded = true;
        }

        public void Collapse()
        {
            IsExpanded = false;
        }

        public void MakeVisible()
        {
            IsVisible = true;
        }

        /// <summary>
        /// On a match, this node and every ancestor on the stack become visible. Ancestors are
        /// expanded only when the criteria is non-empty, so clearing the filter keeps them visible
        /// but collapsed. A non-match hides only this node and leaves the ancestors untouched.
        /// </summary>
        public void ApplyCriteria(string criteria, Stack<IViewModelProperty> ancestors)
        {
            if (MatchesCriteria(criteria))
            {
                IsVisible = true;
                // Show all ancestors and expand them when filtering
                foreach (var ancestor in ancestors)
                {
                    ancestor.IsVisible = true;
                    ancestor.IsExpanded = !string.IsNullOrEmpty(criteria);
                }
                IsExpanded = false; // Always collapse current property
            }
            else
            {
                IsVisible = false;
            }
        }

        public bool MatchesCriteria(string criteria)
        {
            // An empty or null criteria matches every node. Otherwise the text is searched for
            // case-insensitively in Name or Value, so "id" matches a property named "UserId".
            return string.IsNullOrEmpty(criteria) || (Name.ContainsIgnoreCase(criteria, StringComparison.OrdinalIgnoreCase) || Value.ContainsIgnoreCase(criteria, StringComparison.OrdinalIgnoreCase));
        }

        public void ShowOptions()
        {
        }

        public void HideOptions()
        {
        }
    }
}
