using System.Runtime.CompilerServices;
using System.Windows;
using DotVVM.Integration.VisualStudio.Installer.Annotations;
using JetBrains.Annotations;

namespace DotVVM.Integration.VisualStudio.Installer.Base
{
    public class PropertyChangedBase : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Event that acts as invoker of <seealso cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged" />
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies subscribers of the property change.
        /// </summary>
        /// <param name="propertyName" />
        /// Name of the property that's being updated.
        /// <remarks>Caller member name attribute is used to automatically resolve the name of the target property to update.</remarks>
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            // Raises the event on the UI dispatcher, so bound properties can be set from worker
            // threads. The call blocks until the event has been raised.
            Application.Current.Dispatcher.Invoke(() =>
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            });
        }
    }
}
