namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Root of the view-model tree built by ViewModelInfoParser; search and the options switch
    /// are passed down to every top-level property.
    /// </summary>
    public class ViewModelInfo
    {
        public ObservableCollection<IViewModelProperty> Properties { get; } = new ObservableCollection<IViewModelProperty>();

        public void Search(string criteria)
        {
            foreach (var property in Properties)
            {
                property.ApplyCriteria(criteria, new Stack<IViewModelProperty>());
            }
        }

        public void ShowOptions()
        {
            foreach (var property in Properties)
            {
                property.ShowOptions();
            }
        }

        public void HideOptions()
        {
            foreach (var property in Properties)
            {
                property.HideOptions();
            }
        }
    }
}
