/*
 * Base class that raises INotifyPropertyChanged events for derived view models.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a property setter can call
        /// this method with no arguments.
        /// </summary>
        protected void NotifyPropChange([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
