namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Inner node of the tree (a JSON object or array): a leaf without a value whose actions also reach
    /// its children. A node whose name contains "$options" is an options node: the parser creates it
    /// hidden, and ShowOptions/HideOptions switch it.
    /// </summary>
    public class ObjectViewModelProperty : ViewModelProperty
    {
        public ObjectViewModelProperty()
        {
            Type = "Object";
            Value = string.Empty;
        }

        public ObservableCollection<IViewModelProperty> Properties { get; } = new ObservableCollection<IViewModelProperty>();

        private bool IsOptionsNode => Name.Contains("$options");

        public override void Expand()
        {
            base.Expand();
            foreach (var property in Properties)
            {
                property.Expand();
            }
        }

        public override void Collapse()
        {
            base.Collapse();
            foreach (var property in Properties)
            {
                property.Collapse();
            }
        }

        /// <summary>
        /// The node is matched by its name like a leaf (its value is empty), then its children are
        /// searched with this node on the ancestor stack, so a matching child makes it visible again.
        /// </summary>
        public override void ApplyCriteria(string criteria, Stack<IViewModelProperty> ancestors)
        {
            base.ApplyCriteria(criteria, ancestors);

            ancestors.Push(this);
            foreach (var property in Properties)
            {
                property.ApplyCriteria(criteria, ancestors);
            }
            ancestors.Pop();
        }

        /// <summary>
        /// An options node becomes visible with its leaves (which the parser hid with it).
        /// </summary>
        public override void ShowOptions()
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

        public override void HideOptions()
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
