namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels
{
    using System.ComponentModel;

    /// <summary>
    /// Base of the tool window's view models: raises PropertyChanged for the name a setter passes.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
