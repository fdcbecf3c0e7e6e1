// Stand-in for the Windows Phone SDK (Silverlight for Windows Phone 7.1): the controls that InputToolkit,
// its generated ImeControl half, the example and the tests call. Nothing is drawn: there is no renderer.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using StandIn;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Thickness Padding { get; set; }

        /// <summary>
        /// Always moves focus here and returns true; Silverlight returns false when the control
        /// cannot take focus, for example when it is disabled or not visible.
        /// </summary>
        public bool Focus()
        {
            var before = FocusManager.Focused;
            if (before != this)
            {
                FocusManager.Focused = this;
                before?.OnLostFocus();
                this.OnGotFocus();
            }

            return true;
        }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
    }

    public class ScrollViewer : ContentControl
    {
        public void ScrollToHorizontalOffset(double offset)
        {
            // nothing is drawn, so there is nothing to scroll
        }
    }

    public class ItemsControl : Control
    {
        public IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// Builds a new list from ItemsSource on every read, empty when it is null, so changes made
        /// to it are lost; Silverlight's Items is one collection kept in step with ItemsSource.
        /// </summary>
        public IList Items
        {
            get
            {
                return this.ItemsSource == null ? new List<object>() : this.ItemsSource.Cast<object>().ToList();
            }
        }
    }

    public class Grid : FrameworkElement
    {
        public IList Children { get; } = new List<UIElement>();
    }

    // TextChanged and SelectionChanged are queued for the handlers attached at the moment of the change,
    // and run when the phone's message loop turns, as Silverlight raises TextChanged asynchronously.
    public class TextBox : Control
    {
        private string text = string.Empty;
        private int selectionStart;
        private int selectionLength;

        public event TextChangedEventHandler TextChanged;

        public event RoutedEventHandler SelectionChanged;

        public bool IsReadOnly { get; set; }

        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                if (value != this.text)
                {
                    var handler = this.TextChanged;
                    this.text = value;
                    Phone.Post(() => handler?.Invoke(this, new TextChangedEventArgs()));
                    this.Select(0, 0);
                }
            }
        }

        public int SelectionStart
        {
            get
            {
                return this.selectionStart;
            }

            set
            {
                this.Select(value, this.selectionLength);
            }
        }

        public int SelectionLength
        {
            get
            {
                return this.selectionLength;
            }

            set
            {
                this.Select(this.selectionStart, value);
            }
        }

        private void Select(int start, int length)
        {
            if (start != this.selectionStart || length != this.selectionLength)
            {
                var handler = this.SelectionChanged;
                this.selectionStart = start;
                this.selectionLength = length;
                Phone.Post(() => handler?.Invoke(this, new RoutedEventArgs()));
            }
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
}

namespace System.Windows.Input
{
    public enum Key
    {
        None, Back, Enter, Space, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Unknown
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key, int platformKeyCode)
        {
            this.Key = key;
            this.PlatformKeyCode = platformKeyCode;
        }

        public Key Key { get; private set; }

        public int PlatformKeyCode { get; private set; }

        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationDelta TotalManipulation { get; } = new ManipulationDelta();
    }

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    public static class FocusManager
    {
        internal static Controls.Control Focused { get; set; }

        public static object GetFocusedElement()
        {
            return Focused;
        }
    }
}
