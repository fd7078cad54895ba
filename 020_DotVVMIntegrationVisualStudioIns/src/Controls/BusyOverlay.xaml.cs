/*
 * UserControl code-behind for a busy overlay. It exposes Progress, BusyText and IsBusy as bindable
 * dependency properties and copies each change into a private BusyOverlayViewModel, which is the
 * DataContext of the XAML Root element. IsBusy also drives AnimatedVisibility.IsVisible on the
 * control itself, so raising or clearing it animates the overlay in or out.
 */
using System.Windows;
using System.Windows.Controls;
using DotVVM.Integration.VisualStudio.Installer.ControlExtensions.AttachedProperties;

namespace DotVVM.Integration.VisualStudio.Installer.Controls
{
    /// <summary>
    /// Interaction logic for BusyOverlay.xaml
    /// </summary>
    public partial class BusyOverlay : UserControl
    {
        /// <summary>
        /// Every change is copied into viewModel.Progress by ProgressChanged. The default is 0.0.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(BusyOverlay), new PropertyMetadata(0.0, ProgressChanged));

        /// <summary>
        /// Handled by ProgressTextChanged, despite that name. It copies the text, which may be
        /// null, into the view model.
        /// </summary>
        public static readonly DependencyProperty BusyTextProperty =
            DependencyProperty.Register("BusyText", typeof(string), typeof(BusyOverlay), new PropertyMetadata(null, ProgressTextChanged));

        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyOverlay), new PropertyMetadata(false, IsBusyChanged));

        /// <summary>
        /// Created once in the constructor and bound as Root's DataContext. The static callbacks
        /// reach it through the owning instance.
        /// </summary>
        private BusyOverlayViewModel viewModel;
        
        public BusyOverlay()
        {
            InitializeComponent();
            // The view model is assigned after InitializeComponent, so the named Root element
            // already exists.
            Root.DataContext = viewModel = new BusyOverlayViewModel();
        }

        public double Progress
        {
            get { return (double) GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public string BusyText
        {
            get { return (string) GetValue(BusyTextProperty); }
            set { SetValue(BusyTextProperty, value); }
        }

        public bool IsBusy
        {
            get { return (bool) GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        private static void IsBusyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var o = (BusyOverlay)dependencyObject;
            // The view model gets the flag before the animation is triggered, so bound elements
            // are updated first.
            o.viewModel.IsBusy = (bool) dependencyPropertyChangedEventArgs.NewValue;
            // Uses AnimatedVisibility's duration and collapsing settings on this overlay. true
            // shows it and false hides it.
            AnimatedVisibility.SetIsVisible(dependencyObject, (bool) dependencyPropertyChangedEventArgs.NewValue);
        }

        private static void ProgressTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var o = (BusyOverlay)dependencyObject;
            o.viewModel.BusyText = dependencyPropertyChangedEventArgs.NewValue as string;
        }

        private static void ProgressChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var o = (BusyOverlay)dependencyObject;
            o.viewModel.Progress = (double)dependencyPropertyChangedEventArgs.NewValue;
        }
    }
}
