/*
 * Declares a markup control's two bindable properties and the enum of badge kinds. Each property
 * is registered as a DotvvmProperty with a default value, and is read and written through GetValue
 * and SetValue.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Controls;

namespace SampleWebApp.Controls
{
    public class Badge : DotvvmMarkupControl
    {
        public BadgeKind Kind
        {
            get { return (BadgeKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        /// <summary>
        /// When markup sets no Kind, the value is BadgeKind.Info.
        /// </summary>
        public static readonly DotvvmProperty KindProperty
            = DotvvmProperty.Register<BadgeKind, Badge>(c => c.Kind, BadgeKind.Info);

        public string LabelCssClass
        {
            get { return (string)GetValue(LabelCssClassProperty); }
            set { SetValue(LabelCssClassProperty, value); }
        }

        /// <summary>
        /// The default is an empty string rather than null.
        /// </summary>
        public static readonly DotvvmProperty LabelCssClassProperty
            = DotvvmProperty.Register<string, Badge>(c => c.LabelCssClass, "");
    }

    public enum BadgeKind
    {
        Info,
        Warning,
        Danger
    }
}
