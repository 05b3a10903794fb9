// Stand-in for the phone platform: touch and key input (System.Windows.Input). The host delivers them.
using System;

namespace System.Windows.Input
{
    /// <summary>
    /// Input event types, two key codes and a focus holder whose focused element is whatever
    /// SetFocus last stored in one static field.
    /// </summary>
    public enum Key { None = 0, Enter = 3 }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs { }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }

    public class InputScope
    {
        public InputScope(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public static class FocusManager
    {
        private static object focused;

        public static object GetFocusedElement()
        {
            return focused;
        }

        internal static void SetFocus(UIElement element)
        {
            focused = element;
        }
    }
}
