/*
 * Base class for the installer's view models. It adds to PropertyChangedBase a single attached
 * view, a DisplayName that raises change notification, and two settable callbacks that receive a
 * SequenceDirection when the view is shown or hidden.
 */
using System.ComponentModel;
using Caliburn.Micro;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Base
{
    public class ViewModelBase : PropertyChangedBase, IViewAware, ISequenceStepView, IHaveDisplayName
    {
        private object view;

        public event System.EventHandler<Caliburn.Micro.ViewAttachedEventArgs> ViewAttached;

        /// <summary>
        /// Keeps only the most recent view, ignores the context, and then calls the OnViewAttached
        /// hook.
        /// </summary>
        public void AttachView(
            object view,
            object context = null)
        {
            this.view = view;
            OnViewAttached();
        }

        public object GetView(
            object context = null)
        {
            return this.view;
        }

        /// <summary>
        /// Empty hook that derived view models override to react once a view is attached.
        /// </summary>
        protected virtual void OnViewAttached()
        {
        }
        
        string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { 
                displayName = value; 
                // Notifies on every assignment, even when the value is unchanged.
                NotifyOfPropertyChange("DisplayName");
            }
        }

        public System.Action<SequenceDirection> OnViewDisplaying { get; set; }
        public System.Action<SequenceDirection> OnViewHidding { get; set; }
    }
}
