// Stand-in for WPF's media and command types (images, colours, brushes, focus moves, command re-query):
// only their shape, enough for the types that name them to load under Mono; nothing is drawn and nothing has focus.
// Bitmaps hold what they are made from.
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
    /// <summary>A bitmap: it holds what it was made from (size, resolution, format, pixels), nothing is decoded or drawn.</summary>
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
        public double DpiX { get; protected set; }
        public double DpiY { get; protected set; }
        public PixelFormat Format { get; protected set; }

        public static BitmapSource Create(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette, Array pixels, int stride)
            => new PixelBitmap { PixelWidth = pixelWidth, PixelHeight = pixelHeight, DpiX = dpiX, DpiY = dpiY, Format = pixelFormat, Palette = palette, Pixels = pixels, Stride = stride };

        private sealed class PixelBitmap : BitmapSource
        {
            public BitmapPalette Palette { get; set; }
            public Array Pixels { get; set; }
            public int Stride { get; set; }
        }
    }

    /// <summary>A frame of an image file: it holds the file's address (the file is not read).</summary>
    public abstract class BitmapFrame : BitmapSource
    {
        public Uri BaseUri { get; private set; }

        public static BitmapFrame Create(Uri bitmapUri) => new FileFrame { BaseUri = bitmapUri ?? throw new ArgumentNullException(nameof(bitmapUri)) };

        private sealed class FileFrame : BitmapFrame { }
    }

    public sealed class BitmapPalette { }
}

namespace System.Windows.Media
{
    /// <summary>A pixel format, known by its name.</summary>
    public struct PixelFormat
    {
        internal PixelFormat(string name) { Name = name; }
        private string Name { get; }
        public override string ToString() => Name;
    }

    public static class PixelFormats
    {
        public static PixelFormat Bgra32 => new PixelFormat("Bgra32");
    }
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
    /// <summary>No window shows commands, so a re-query has no one to tell.</summary>
    public static class CommandManager
    {
        public static event EventHandler RequerySuggested { add { } remove { } }
        public static void InvalidateRequerySuggested() { }
    }
}
