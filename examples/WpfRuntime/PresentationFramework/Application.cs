// Stand-in for WPF's application object: there is no WPF application under Mono, so Current is null (Visual Studio's
// ThreadHelper then uses the UI thread dispatcher the host hands in).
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
