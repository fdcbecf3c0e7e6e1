// Stand-in for the phone itself, apart from the SDK's names: its keyboard, taps and app life cycle,
// and the message loop that runs the events that the SDK stand-in queues.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Shell;

namespace StandIn
{
    public static class Phone
    {
        private static Queue<Action> queued = new Queue<Action>();

        // One key a character: a-z, ' ' Space, '.', ',', '<' Back, '>' Enter
        public static void Type(string keys)
        {
            foreach (var key in keys)
            {
                switch (key)
                {
                    case '<':
                        Turn(() => Press(Key.Back, 8, null));
                        break;
                    case '>':
                        Turn(() => Press(Key.Enter, 13, Environment.NewLine));
                        break;
                    case ' ':
                        Turn(() => Press(Key.Space, 32, " "));
                        break;
                    case ',':
                        Turn(() => Press(Key.Unknown, 188, ","));
                        break;
                    case '.':
                        Turn(() => Press(Key.Unknown, 190, "."));
                        break;
                    default:
                        Turn(() => Press(Enum.Parse<Key>(key.ToString().ToUpperInvariant()), char.ToUpperInvariant(key), key.ToString()));
                        break;
                }
            }
        }

        // MouseEnter, then ManipulationCompleted with no translation
        public static void Tap(UIElement element)
        {
            Turn(element.OnTap);
        }

        public static void Deactivate()
        {
            Turn(() => Services().ForEach(service => service.OnDeactivated()));
        }

        public static void Close()
        {
            Turn(() => Services().ForEach(service => service.OnClosing()));
        }

        internal static void Post(Action action)
        {
            queued.Enqueue(action);
        }

        private static List<PhoneApplicationService> Services()
        {
            return Application.Current.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().ToList();
        }

        // Queued events run before and after each input
        private static void Turn(Action input)
        {
            Run();
            input();
            Run();
        }

        private static void Run()
        {
            while (queued.Count > 0)
            {
                queued.Dequeue()();
            }
        }

        // KeyDown to the focused element; where no handler set Handled, a TextBox edits itself as the keyboard would
        private static void Press(Key key, int platformKeyCode, string typed)
        {
            var focused = FocusManager.Focused;
            var e = new KeyEventArgs(key, platformKeyCode);
            focused?.OnKeyDown(e);
            var textBox = focused as TextBox;
            if (e.Handled == false && textBox != null && textBox.IsReadOnly == false)
            {
                var start = textBox.SelectionStart;
                var end = start + textBox.SelectionLength;
                if (typed == null && start == end && start > 0)
                {
                    start--;
                }

                textBox.Text = textBox.Text.Substring(0, start) + typed + textBox.Text.Substring(end);
                textBox.SelectionStart = start + (typed ?? string.Empty).Length;
            }
        }
    }
}
