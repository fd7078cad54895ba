namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using DotVVM.Integration.VisualStudio.Common.Extensions;

    /// <summary>
    /// Inner node of the tree (a JSON object or array). A node whose name contains "$options" is
    /// an options node: the parser creates it hidden, and ShowOptions/HideOptions switch it.
    /// </summary>
    public class ObjectViewModelProperty : BaseViewModel, IViewModelProperty
    {
        private bool isVisible = true;
        private bool isExpanded;

        public string Name { get; set; }

        public string Type => "Object";

        public string Value => string.Empty;

        public ObservableCollection<IViewModelProperty> Properties { get; } = new ObservableCollection<IViewModelProperty>();

        private bool IsOptionsNode => Name.Contains("$options");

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

        public void Expand()
        {
            IsExpanded = true;
            foreach (var property in Properties)
            {
                property.Expand();
            }
        }

        public void Collapse()
        {
            IsExpanded = false;
            foreach (var property in Properties)
            {
                property.Collapse();
            }
        }

        public void MakeVisible()
        {
            IsVisible = true;
        }

        /// <summary>
        /// The node is matched by its name like a leaf, then its children are searched with this
        /// node on the ancestor stack, so a matching child makes it visible again.
        /// </summary>
        public void ApplyCriteria(string criteria, Stack<IViewModelProperty> ancestors)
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

            ancestors.Push(this);
            foreach (var property in Properties)
            {
                property.ApplyCriteria(criteria, ancestors);
            }
            ancestors.Pop();
        }

        public bool MatchesCriteria(string criteria)
        {
            return string.IsNullOrEmpty(criteria) ||
                Name.ContainsIgnoreCase(criteria, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An options node becomes visible with its leaves (which the parser hid with it).
        /// </summary>
        public void ShowOptions()
        {
            if (IsOptionsNode)
            {
                MakeVisible();
                foreach (var property in Properties)
                {
                    property.MakeVisible();
                }
            }

            foreach (var property in Properties)
            {
                property.ShowOptions();
            }
        }

        public void HideOptions()
        {
            if (IsOptionsNode)
            {
                IsVisible = false;
            }

            foreach (var property in Properties)
            {
                property.HideOptions();
            }
        }
    }
}
