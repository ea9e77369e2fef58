// Stand-in for the Silverlight runtime (System.Windows.Input): event data for the mouse and keys the
// launcher raises, and the keyboard's modifier state.
namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8,
        Apple = 8
    }

    public enum Key
    {
        None, Back, Tab, Enter, Shift, Ctrl, Alt, CapsLock, Escape, Space, PageUp, PageDown, End, Home,
        Left, Up, Right, Down, Insert, Delete,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumPad0, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply, Add, Subtract, Decimal, Divide, Unknown
    }

    public static class Keyboard
    {
        /// <summary>
        /// The modifiers held down; the launcher sets them around a key press.
        /// </summary>
        public static ModifierKeys Modifiers { get; set; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point _position;

        public MouseEventArgs()
        {
        }

        public MouseEventArgs(Point position)
        {
            _position = position;
        }

        /// <summary>
        /// This stub ignores relativeTo and returns the same stored point for any element, unlike
        /// Silverlight, which gives the position relative to that element, or to the plug-in's
        /// content when it is null.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return _position;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs()
        {
        }

        public MouseButtonEventArgs(Point position) : base(position)
        {
        }

        public bool Handled { get; set; }

        public int ClickCount { get; set; }
    }

    public class MouseWheelEventArgs : MouseEventArgs
    {
        public int Delta { get; set; }

        public bool Handled { get; set; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }

        public int PlatformKeyCode { get; set; }

        public bool Handled { get; set; }
    }

    public sealed class Cursor
    {
        internal Cursor(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor("Arrow");
        public static readonly Cursor Hand = new Cursor("Hand");
        public static readonly Cursor Wait = new Cursor("Wait");
        public static readonly Cursor IBeam = new Cursor("IBeam");
        public static readonly Cursor SizeNS = new Cursor("SizeNS");
        public static readonly Cursor SizeWE = new Cursor("SizeWE");
        public static readonly Cursor SizeNESW = new Cursor("SizeNESW");
        public static readonly Cursor SizeNWSE = new Cursor("SizeNWSE");
        public static readonly Cursor None = new Cursor("None");
    }
}
