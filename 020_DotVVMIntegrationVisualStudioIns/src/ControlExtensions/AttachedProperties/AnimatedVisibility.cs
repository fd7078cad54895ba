/*
 * Attached properties that fade or collapse any FrameworkElement when its IsVisible flag flips,
 * instead of switching visibility at once. Setting IsVisible starts IsVisibleChangedCallback,
 * which sends true to Show and false to Hide. Both read the element's own Duration and
 * IsCollapsing at that moment and hand the animation work to AnimationsHelper. Duration and
 * IsCollapsing must therefore be set before IsVisible changes if they are to affect that
 * transition.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using Duration = System.Windows.Duration;

namespace DotVVM.Integration.VisualStudio.Installer.ControlExtensions.AttachedProperties
{
    public class AnimatedVisibility
    {
        /// <summary>
        /// Animation length. An element that never sets it animates for half a second.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.RegisterAttached("Duration", typeof(Duration), typeof(AnimatedVisibility), new PropertyMetadata(new Duration(TimeSpan.FromSeconds(.5))));

        /// <summary>
        /// Read at each transition and passed to AnimationsHelper, which decides how the element is
        /// hidden or shown. It is false unless set.
        /// </summary>
        public static readonly DependencyProperty IsCollapsingProperty =
            DependencyProperty.RegisterAttached("IsCollapsing", typeof(bool), typeof(AnimatedVisibility), new PropertyMetadata(false));

        /// <summary>
        /// The trigger property. Only changes fire IsVisibleChangedCallback, so setting false on an
        /// element that still has the default false does not animate.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(AnimatedVisibility), new PropertyMetadata(false, IsVisibleChangedCallback));
        

        public static void SetIsCollapsing(DependencyObject element, bool value)
        {
            element.SetValue(IsCollapsingProperty, value);
        }

        public static bool GetIsCollapsing(DependencyObject element)
        {
            return (bool)element.GetValue(IsCollapsingProperty);
        }

        public static void SetDuration(DependencyObject element, Duration value)
        {
            element.SetValue(DurationProperty, value);
        }

        public static Duration GetDuration(DependencyObject element)
        {
            return (Duration)element.GetValue(DurationProperty);
        }

        public static void SetIsVisible(DependencyObject element, bool value)
        {
            element.SetValue(IsVisibleProperty, value);
        }

        public static bool GetIsVisible(DependencyObject element)
        {
            return (bool)element.GetValue(IsVisibleProperty);
        }

        private static void IsVisibleChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // Dispatcher.CurrentDispatcher is the dispatcher of the thread raising the change, so
            // Invoke runs the delegate synchronously on that same thread.
            Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                // Elements that are not FrameworkElement are ignored, because the helper works on
                // FrameworkElement.
                var element = dependencyObject as FrameworkElement;
                if (null != element && args.NewValue != args.OldValue)
                {
                    if ((bool) args.NewValue)
                    {
                        Show(element);
                    }
                    else
                    {
                        Hide(element);
                    }
                }
            });
        }

        /// <summary>
        /// async void, so the property callback returns as soon as the animation awaits, and no
        /// caller waits for it to finish.
        /// </summary>
        private static async void Show(FrameworkElement element)
        {
            // Validation runs before the animation starts.
            AnimationsHelper.ValidateElement(element);
            await AnimationsHelper.ShowElement(element, GetDuration(element), GetIsCollapsing(element));
        }

        private static async void Hide(FrameworkElement element)
        {
            AnimationsHelper.ValidateElement(element);
            await AnimationsHelper.HideElement(element, GetDuration(element), GetIsCollapsing(element));
        }
    }
}
