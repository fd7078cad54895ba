/*
 * Base for view models that raise PropertyChanged, filling in the caller's member name when no
 * name is passed.
 */
using System.ComponentModel;
using System.Windows.Threading;
using System.Runtime.CompilerServices;


namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropChange([CallerMemberName] string propertyName = null)
        {
            // CurrentDispatcher belongs to the calling thread, so the handlers run synchronously
            // on whichever thread set the property.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() => 
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            });
        }
    }
}
