/*
 * Leaf node of the view-model tree: name, type and value text, plus visibility and expansion flags
 * that raise change notifications only when their value actually changes. ApplyCriteria does the
 * search filtering, and the virtual members let subclasses override expanding, collapsing,
 * filtering and options handling.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel
{
    using System;
    using System.Collections.Generic;
    using DotVVM.Integration.VisualStudio.Common.Extensions;

    public class ViewModelProperty : BaseViewModel, IViewModelProperty
    {
        private bool isVisible = true;
        private bool isExpanded;

        public string Name { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }

            set
            {
                if (isExpanded == value)
                    return;

                isExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }

            set
            {
                if (isVisible == value)
                    return;

                isVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        public virtual void Expand()
        {
            IsExpanded = true;
        }

        public virtual void Collapse()
        {
            IsExpanded = false;
        }

        public void MakeVisible()
        {
            IsVisible = true;
        }

        /// <summary>
        /// On a match the node is shown and collapsed, and every ancestor on the stack is made
        /// visible, expanded for a real search and collapsed when the criteria are empty, so
        /// clearing the search folds the tree. Searching "id" with a matching leaf under Customer
        /// shows and expands Customer. A non-match hides only this node.
        /// </summary>
        public virtual void ApplyCriteria(string criteria, Stack<IViewModelProperty> ancestors)
        {
            if (MatchesCriteria(criteria))
            {
                IsVisible = true;

                foreach (var parent in ancestors)
                {
                    parent.IsVisible = true;
                    parent.IsExpanded = !string.IsNullOrEmpty(criteria);
                }

                IsExpanded = false;
            }
            else
            {
                IsVisible = false;
            }
        }

        public bool MatchesCriteria(string criteria)
        {
            // Null or empty criteria match every node.
            return string.IsNullOrEmpty(criteria) ||
                Name.ContainsIgnoreCase(criteria, StringComparison.OrdinalIgnoreCase) ||
                Value.ContainsIgnoreCase(criteria, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// No-ops on a leaf; its options visibility is fixed by the parser through IsVisible.
        /// </summary>
        public virtual void ShowOptions() { }

        public virtual void HideOptions() { }
    }
}
