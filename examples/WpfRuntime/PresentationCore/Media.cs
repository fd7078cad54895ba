// Stand-in for WPF's media, focus and command types (images, colours, brushes, keyboard focus, command re-query):
// only their shape, enough for the types that name them to load under Mono; nothing is drawn and nothing has focus.
namespace System.Windows.Media
{
    public abstract class ImageSource { }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromRgb(byte r, byte g, byte b) => new Color { A = 0xFF, R = r, G = g, B = b };
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public abstract class Brush { }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource { }
}

namespace System.Windows.Media
{
    public sealed class Pen { }
    public sealed class TextEffectCollection { }
    public enum TextRenderingMode { Auto, Aliased, Grayscale, ClearType }
    public abstract class Transform { }
    public sealed class Typeface { }
}

namespace System.Windows
{
    public sealed class TextDecorationCollection { }
    public partial class UIElement : DependencyObject { }
    public interface IInputElement { }
    public interface IDataObject { }
    [Flags] public enum DragDropEffects { None = 0, Copy = 1, Move = 2, Link = 4, Scroll = int.MinValue, All = Copy | Move | Scroll }
    [Flags] public enum DragDropKeyStates { None = 0, LeftMouseButton = 1, RightMouseButton = 2, ShiftKey = 4, ControlKey = 8, MiddleMouseButton = 16, AltKey = 32 }
}

namespace System.Windows.Automation.Peers
{
    public enum AutomationControlType { Button, Calendar, CheckBox, ComboBox, Edit, Hyperlink, Image, ListItem, List, Menu, MenuBar, MenuItem, ProgressBar, RadioButton, ScrollBar, Slider, Spinner, StatusBar, Tab, TabItem, Text, ToolBar, ToolTip, Tree, TreeItem, Custom, Group, Thumb, DataGrid, DataItem, Document, SplitButton, Window, Pane, Header, HeaderItem, Table, TitleBar, Separator }
    public enum PatternInterface { Invoke, Selection, Value, RangeValue, Scroll, ScrollItem, ExpandCollapse, Grid, GridItem, MultipleView, Window, SelectionItem, Dock, Table, TableItem, Toggle, Transform, Text, ItemContainer, VirtualizedItem, SynchronizedInput }
}

namespace System.Windows
{
    public partial class UIElement
    {
        public bool MoveFocus(System.Windows.Input.TraversalRequest request) => false;
    }
}

namespace System.Windows.Input
{
    /// <summary>No window has the keyboard: no element has focus.</summary>
    public static class Keyboard
    {
        public static System.Windows.IInputElement FocusedElement => null;
    }

    /// <summary>No window shows commands, so a re-query has no one to tell.</summary>
    public static class CommandManager
    {
        public static event EventHandler RequerySuggested { add { } remove { } }
        public static void InvalidateRequerySuggested() { }
    }
}
