// Stand-in for WPF's application object and message box: there is no WPF application under Mono, so Current is null
// (Visual Studio's ThreadHelper then uses the UI thread dispatcher the host hands in), and no screen for a message box.
namespace System.Windows
{
    public class Application
    {
        public static Application Current => null;

        public System.Windows.Threading.Dispatcher Dispatcher => null;

        public WindowCollection Windows { get; } = new WindowCollection();
    }

    public class Window { }

    public sealed class WindowCollection : System.Collections.Generic.List<Window> { }
}

namespace System.Windows
{
    public enum ResourceDictionaryLocation { None, SourceAssembly, ExternalAssembly }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation) { }
    }
}

namespace System.Windows
{
    public class FrameworkElement : UIElement { }
    public enum GridUnitType { Auto, Pixel, Star }
}

namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
}

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }
    public enum MessageBoxImage { None = 0, Hand = 16, Stop = 16, Error = 16, Question = 32, Exclamation = 48, Warning = 48, Asterisk = 64, Information = 64 }

    /// <summary>There is no screen to show a message box on: its caption and text go to the error output, unanswered.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption) => Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Error.WriteLine($"[{caption}] {messageBoxText}");
            return MessageBoxResult.None;
        }
    }
}
