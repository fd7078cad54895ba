// Stand-in for WPF's text input types that the package's UI-testing handler builds to type a character: a text
// composition carrying the typed text, its event arguments and the routed event they are raised as. There is no input
// system under Mono: the keyboard device and the input manager are plain objects, and no element has keyboard focus.
namespace System.Windows
{
    public interface IInputElement { }

    public sealed class RoutedEvent
    {
        internal RoutedEvent(string name) { Name = name; }
        public string Name { get; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEvent RoutedEvent { get; set; }
        public object Source { get; set; }
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Input
{
    public abstract class InputDevice { }

    public abstract class KeyboardDevice : InputDevice { }

    public static class Keyboard
    {
        public static KeyboardDevice PrimaryDevice { get; } = new PrimaryKeyboardDevice();

        /// <summary>No window has the keyboard: no element has focus.</summary>
        public static System.Windows.IInputElement FocusedElement => null;

        private sealed class PrimaryKeyboardDevice : KeyboardDevice { }
    }

    public sealed class InputManager
    {
        public static InputManager Current { get; } = new InputManager();
    }

    public class TextComposition
    {
        public TextComposition(InputManager inputManager, IInputElement source, string resultText)
        {
            Source = source;
            Text = resultText;
        }

        public IInputElement Source { get; }
        public string Text { get; }
    }

    public class InputEventArgs : RoutedEventArgs
    {
        public InputEventArgs(InputDevice inputDevice, int timestamp)
        {
            Device = inputDevice;
            Timestamp = timestamp;
        }

        public InputDevice Device { get; }
        public int Timestamp { get; }
    }

    public class KeyboardEventArgs : InputEventArgs
    {
        public KeyboardEventArgs(KeyboardDevice keyboard, int timestamp) : base(keyboard, timestamp) { }
    }

    /// <summary>Named by the editor's key processor (no keys are pressed here).</summary>
    public class KeyEventArgs : KeyboardEventArgs
    {
        public KeyEventArgs(KeyboardDevice keyboard, int timestamp) : base(keyboard, timestamp) { }
    }

    public class TextCompositionEventArgs : InputEventArgs
    {
        public TextCompositionEventArgs(InputDevice inputDevice, TextComposition composition) : base(inputDevice, Environment.TickCount)
        {
            TextComposition = composition;
        }

        public TextComposition TextComposition { get; }
        public string Text => TextComposition.Text;
    }

    public static class TextCompositionManager
    {
        public static readonly RoutedEvent TextInputEvent = new RoutedEvent("TextInput");
    }
}
