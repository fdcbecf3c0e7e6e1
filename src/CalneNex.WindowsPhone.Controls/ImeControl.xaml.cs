/*
 * On-screen IME panel bound to a TextBox. While enabled, it intercepts the box's key presses,
 * collects letters and dots in its own code box, and inserts chosen words at the box's last
 * recorded selection. Each edit of the code box runs DictionaryController.NewTurn. The
 * InputChanged result either shows the remaining code with up to 20 candidates or, once the code
 * is used up, splices the text into the TextBox and clears the code box. Code-box writes made from
 * a result detach its TextChanged handler first, so the controller's picked-code state is not
 * reset.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalneNex.WindowsPhone.Controls.Extensions;

namespace CalneNex.WindowsPhone.Controls
{
    public partial class ImeControl : UserControl
    {
        /// <summary>
        /// Changing the target moves the event hooks from the old box to the new one.
        /// </summary>
        public static readonly DependencyProperty TextBoxProperty = DependencyProperty.Register(
    "TextBox", typeof(TextBox), typeof(ImeControl), new PropertyMetadata(TextBoxChangedCallback));

        public TextBox TextBox
        {
            get
            {
                return (TextBox)GetValue(TextBoxProperty);
            }

            set
            {
                SetValue(TextBoxProperty, value);
            }
        }

        /// <summary>
        /// The old box is always unhooked. The new one is hooked only while the control is enabled;
        /// otherwise IsEnabledChangedCallback hooks it later.
        /// </summary>
        private static void TextBoxChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ime = (ImeControl)d;
            // 解绑旧对象的事件
            if (e.OldValue != null)
            {
                UnregisterTextBoxEvent((TextBox)e.OldValue, ime);
            }

            // 绑定新对象的事件
            if (e.NewValue != null && ime.IsEnabled)
            {
                RegisterTextBoxEvent((TextBox)e.NewValue, ime);
            }
        }

        public static readonly DependencyProperty InputModeProperty = DependencyProperty.Register(
            "InputMode", typeof(InputMode), typeof(ImeControl), new PropertyMetadata(InputModeChangedCallback));

        public InputMode InputMode
        {
            get
            {
                return (InputMode)GetValue(InputModeProperty);
            }

            set
            {
                SetValue(InputModeProperty, value);
            }
        }

        /// <summary>
        /// The dictionary is static, so a mode change on any ImeControl reloads it for all of them.
        /// </summary>
        private static void InputModeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                DictionaryController.Reload((InputMode)e.NewValue);
            }
        }

        /// <summary>
        /// Defaults to true. It only attaches or detaches the TextBox hooks.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            "IsEnabled", typeof(bool), typeof(ImeControl), new PropertyMetadata(true, IsEnabledChangedCallback));

        public bool IsEnabled
        {
            get
            {
                return (bool)GetValue(IsEnabledProperty);
            }

            set
            {
                SetValue(IsEnabledProperty, value);
            }
        }

        /// <summary>
        /// Toggling hooks or unhooks the current box; with no box set, the value takes effect when
        /// one is assigned.
        /// </summary>
        private static void IsEnabledChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ime = (ImeControl)d;
            if (ime.TextBox != null && e.NewValue != e.OldValue)
            {
                if ((bool)e.NewValue)
                {
                    RegisterTextBoxEvent(ime.TextBox, ime);
                }
                else
                {
                    UnregisterTextBoxEvent(ime.TextBox, ime);
                }
            }
        }

        private DictionaryController dictionaryController;
        /// <summary>
        /// The candidates currently shown, set as the items control's DataContext.
        /// </summary>
        private ObservableCollection<WordItem> bindingItems = new ObservableCollection<WordItem>();
        /// <summary>
        /// The last code text passed to the controller, so TextChanged reacts only to real changes.
        /// </summary>
        private string lastInputCode = string.Empty;
        /// <summary>
        /// Full candidate list of the latest result, paged into bindingItems by LoadMore;
        /// wordOffset counts how many are already shown.
        /// </summary>
        private WordItem[] wordResults;
        private int wordOffset;

        // 给 TextBox 用的临时变量
        private int textBoxSelectionStart = 0;
        /// <summary>
        /// Selection snapshot kept by textBox_SelectionChanged. Every insertion into the TextBox
        /// replaces this range and places the caret after the inserted text.
        /// </summary>
        private int textBoxSelectionLength = 0;
        /// <summary>
        /// Text snapshot taken after each TextBox change, used to undo an edit that arrives while a
        /// code is pending.
        /// </summary>
        private string textBoxText = string.Empty;

        /// <summary>
        /// Outside the designer, the panel starts hidden and the controller's result handler is
        /// wired up.
        /// </summary>
        public ImeControl()
        {
            this.InitializeComponent();

            if (DesignerProperties.IsInDesignTool == false)
            {
                // 避免被切换页面时遮挡住主界面
                this.Visibility = Visibility.Collapsed;

                this.itemsControl.DataContext = bindingItems;
                this.dictionaryController = new DictionaryController();
                this.dictionaryController.InputChanged += (sender, e) =>
                {
                    // 清除之前的输入结果
                    this.bindingItems.Clear();

                    // 根据不同状况有不同处理
                    if (e.IsCompleted == true)
                    {
                        // 输入完毕
                        this.txtInputCode.TextChanged -= txtInputCode_TextChanged;
                        this.txtInputCode.Text = string.Empty;
                        this.txtInputCode.TextChanged += txtInputCode_TextChanged;
                        this.lastInputCode = string.Empty;
                        // For example, text "ab" with saved start 1, length 0 and InputCode "你好"
                        // becomes "a你好b" with the caret at 3.
                        this.TextBox.Text = this.TextBox.Text.Substring(0, this.textBoxSelectionStart) + e.InputCode + this.TextBox.Text.Substring(this.textBoxSelectionStart + this.textBoxSelectionLength);
                        this.TextBox.SelectionStart = this.textBoxSelectionStart + e.InputCode.Length;
                    }
                    else
                    {
                        this.txtInputCode.TextChanged -= txtInputCode_TextChanged;
                        // For example, after picking "你" from "nihao" this shows "你hao".
                        this.txtInputCode.Text = e.InputCode;
                        this.txtInputCode.TextChanged += txtInputCode_TextChanged;
                        this.wordResults = e.Words;
                        // Each new result restarts paging from the first candidate.
                        this.wordOffset = 0;
                        this.LoadMore();
                    }
                };
            }
        }

        /// <summary>
        /// Only changed text is passed on. This single-argument call starts a new phrase, so typing
        /// after a pick discards the earlier picked codes.
        /// </summary>
        private void txtInputCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtInputCode.Text != this.lastInputCode)
            {
                this.lastInputCode = txtInputCode.Text;
                this.dictionaryController.NewTurn(txtInputCode.Text);
            }
        }

        private void btnDouble_MouseEnter(object sender, MouseEventArgs e)
        {
            this.TextBox.Focus();
        }

        // 布局双段
        private void btnDouble_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // A bottom padding of 0 marks the single-row layout. In that case the tap adds 60 to
            // the code box and button bottom margins, the scroll viewer's bottom padding and its
            // height; any other padding value removes 60 from each.
            this.TextBox.Focus();
            var padding = this.scrollViewer.Padding;
            if (padding.Bottom == 0)
            {
                this.txtInputCode.Margin = new Thickness(
                                        this.txtInputCode.Margin.Left,
                                        this.txtInputCode.Margin.Top,
                                        this.txtInputCode.Margin.Right,
                                        this.txtInputCode.Margin.Bottom + 60);
                this.btnDouble.Margin = new Thickness(
                    this.btnDouble.Margin.Left,
                    this.btnDouble.Margin.Top,
                    this.btnDouble.Margin.Right,
                    this.btnDouble.Margin.Bottom + 60);
                this.scrollViewer.Padding = new Thickness(
                    this.scrollViewer.Padding.Left,
                    this.scrollViewer.Padding.Top,
                    this.scrollViewer.Padding.Right,
                    this.scrollViewer.Padding.Bottom + 60);
                this.scrollViewer.Height += 60;
            }
            else
            {
                this.txtInputCode.Margin = new Thickness(
                                        this.txtInputCode.Margin.Left,
                                        this.txtInputCode.Margin.Top,
                                        this.txtInputCode.Margin.Right,
                                        this.txtInputCode.Margin.Bottom - 60);
                this.btnDouble.Margin = new Thickness(
                    this.btnDouble.Margin.Left,
                    this.btnDouble.Margin.Top,
                    this.btnDouble.Margin.Right,
                    this.btnDouble.Margin.Bottom - 60);
                this.scrollViewer.Padding = new Thickness(
                    this.scrollViewer.Padding.Left,
                    this.scrollViewer.Padding.Top,
                    this.scrollViewer.Padding.Right,
                    this.scrollViewer.Padding.Bottom - 60);
                this.scrollViewer.Height -= 60;
            }
        }

        /// <summary>
        /// Any TextBox change that arrives while a code is pending is reverted.
        /// </summary>
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.TextBox.Focus();

            // 对策：处于输入状态时键盘会发生变化
            if (string.IsNullOrEmpty(this.txtInputCode.Text) == false)
            {
                // Also drops the last code character. The restore below runs with both TextBox
                // handlers detached, so it does not re-enter here or overwrite the saved
                // selection.
                this.txtInputCode.Text = this.txtInputCode.Text.Substring(0, this.txtInputCode.Text.Length - 1);
                this.TextBox.SelectionChanged -= this.textBox_SelectionChanged;
                this.TextBox.TextChanged -= this.textBox_TextChanged;
                this.TextBox.Text = this.textBoxText;
                this.TextBox.SelectionStart = this.textBoxSelectionStart;
                this.TextBox.SelectionLength = this.textBoxSelectionLength;
                this.TextBox.TextChanged += this.textBox_TextChanged;
                this.TextBox.SelectionChanged += this.textBox_SelectionChanged;
            }

            // Refreshed after every change, including a restore, so it holds the latest accepted
            // text.
            this.textBoxText = this.TextBox.Text;
        }

        /// <summary>
        /// Marking a key Handled keeps it from reaching the TextBox.
        /// </summary>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // 回到最初的位置
            this.scrollViewer.ScrollToHorizontalOffset(0);

            switch (e.Key)
            {
                // 英文字母
                case Key.A:
                case Key.B:
                case Key.C:
                case Key.D:
                case Key.E:
                case Key.F:
                case Key.G:
                case Key.H:
                case Key.I:
                case Key.J:
                case Key.K:
                case Key.L:
                case Key.M:
                case Key.N:
                case Key.O:
                case Key.P:
                case Key.Q:
                case Key.R:
                case Key.S:
                case Key.T:
                case Key.U:
                case Key.V:
                case Key.W:
                case Key.X:
                case Key.Y:
                case Key.Z:
                    // Key names are single capital letters, so lowercasing gives the code letter.
                    // Appending it raises the code box's TextChanged, which runs NewTurn.
                    this.txtInputCode.Text += e.Key.ToString().ToLowerInvariant();
                    e.Handled = true;
                    break;
                // 空格
                case Key.Space:
                    // With a code pending, Space picks the first shown candidate; if no candidate
                    // is shown, the key is just swallowed. With no code, Space inserts a space
                    // over the saved selection.
                    if (string.IsNullOrEmpty(this.txtInputCode.Text) == false)
                    {
                        if (this.itemsControl.Items.Count > 0)
                        {
                            this.dictionaryController.NewTurn(txtInputCode.Text, (WordItem)this.itemsControl.Items[0]);
                        }
                        e.Handled = true;
                    }
                    else
                    {
                        this.TextBox.Text = this.TextBox.Text.Substring(0, this.textBoxSelectionStart) + " " + this.TextBox.Text.Substring(this.textBoxSelectionStart + this.textBoxSelectionLength);
                        this.TextBox.SelectionStart = this.textBoxSelectionStart + 1;
                        e.Handled = true;
                    }

                    break;
                // 回车
                case Key.Enter:
                    // With a code pending, Enter commits the raw code letters as typed and clears
                    // the code box. Otherwise it inserts a line break over the saved selection.
                    if (string.IsNullOrEmpty(this.txtInputCode.Text) == false)
                    {
                        this.TextBox.Text = this.TextBox.Text.Substring(0, this.textBoxSelectionStart) + this.txtInputCode.Text + this.TextBox.Text.Substring(this.textBoxSelectionStart + this.textBoxSelectionLength);
                        this.TextBox.SelectionStart = this.textBoxSelectionStart + this.txtInputCode.Text.Length;
                        this.txtInputCode.Text = string.Empty;
                        e.Handled = true;
                    }
                    else
                    {
                        this.TextBox.Text = this.TextBox.Text.Substring(0, this.textBoxSelectionStart) + Environment.NewLine + this.TextBox.Text.Substring(this.textBoxSelectionStart + this.textBoxSelectionLength);
                        this.TextBox.SelectionStart = this.textBoxSelectionStart + Environment.NewLine.Length;
                        e.Handled = true;
                    }

                    break;
                // 退格键
                case Key.Back:
                    // Backspace is taken over only while a code is pending; otherwise the TextBox
                    // deletes as usual.
                    if (string.IsNullOrEmpty(this.txtInputCode.Text) == false)
                    {
                        this.txtInputCode.Text = this.txtInputCode.Text.Substring(0, this.txtInputCode.Text.Length - 1);
                        e.Handled = true;
                    }

                    break;
                default:
                    // Key code 190 extends the code with a dot, which brings up punctuation
                    // candidates and separates phrase segments for learning. Any other key is
                    // swallowed while a code is pending. With no code, 188 inserts a full-width
                    // comma and every other key reaches the TextBox.
                    if (e.PlatformKeyCode == 190)
                    {
                        this.txtInputCode.Text += ".";
                        e.Handled = true;
                    }
                    else if (string.IsNullOrEmpty(this.txtInputCode.Text) == false)
                    {
                        e.Handled = true;
                    }
                    else if (e.PlatformKeyCode == 188)
                    {
                        this.TextBox.Text = this.TextBox.Text.Substring(0, this.textBoxSelectionStart) + "，" + this.TextBox.Text.Substring(this.textBoxSelectionStart + this.textBoxSelectionLength);
                        this.TextBox.SelectionStart = this.textBoxSelectionStart + 1;
                        e.Handled = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// The panel is shown only while the bound box has focus.
        /// </summary>
        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Visible;
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Also called with null arguments by RegisterTextBoxEvent to seed the snapshot.
        /// </summary>
        private void textBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            this.textBoxSelectionStart = this.TextBox.SelectionStart;
            this.textBoxSelectionLength = this.TextBox.SelectionLength;
        }

        /// <summary>
        /// Appends at most 20 more candidates starting at wordOffset. For example, 45 results with
        /// offset 40 adds the last 5 and leaves the offset at 45.
        /// </summary>
        private void LoadMore()
        {
            int end = this.wordOffset + 20;
            if (end > wordResults.Length)
            {
                end = this.wordResults.Length;
            }

            for (; wordOffset < end; wordOffset++)
            {
                this.bindingItems.Add(wordResults[wordOffset]);
            }
        }

        /// <summary>
        /// Hooks the five handlers, seeds the selection snapshot, and shows the panel right away if
        /// the box already has focus.
        /// </summary>
        private static void RegisterTextBoxEvent(TextBox textBox, ImeControl ime)
        {
            textBox.TextChanged += ime.textBox_TextChanged;
            textBox.KeyDown += ime.textBox_KeyDown;
            textBox.GotFocus += ime.textBox_GotFocus;
            textBox.LostFocus += ime.textBox_LostFocus;
            textBox.SelectionChanged += ime.textBox_SelectionChanged;
            ime.textBox_SelectionChanged(textBox, null);
            if (object.Equals(FocusManager.GetFocusedElement(), textBox))
            {
                ime.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Detaches the same five handlers and hides the panel.
        /// </summary>
        private static void UnregisterTextBoxEvent(TextBox textBox, ImeControl ime)
        {
            textBox.TextChanged -= ime.textBox_TextChanged;
            textBox.KeyDown -= ime.textBox_KeyDown;
            textBox.GotFocus -= ime.textBox_GotFocus;
            textBox.LostFocus -= ime.textBox_LostFocus;
            textBox.SelectionChanged -= ime.textBox_SelectionChanged;
            if (ime.Visibility == Visibility.Visible)
            {
                ime.Visibility = Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// One candidate: the code it answers, the word, and the dictionary it came from.
    /// </summary>
    internal class WordItem
    {
        public string InputCode { get; private set; }

        public string Word { get; private set; }

        public WordSource Source { get; private set; }

        /// <summary>
        /// Leaves Source at its default value.
        /// </summary>
        public WordItem(string inputCode, string word)
        {
            this.InputCode = inputCode;
            this.Word = word;
        }

        public WordItem(string inputCode, string word, WordSource source)
        {
            this.InputCode = inputCode; this.Word = word; this.Source = source;
        }
    }

    namespace Extensions
    {
        internal static class ManipulationCompletedEventArgsExtension
        {
            static Point Zero = new Point(0, 0);

            /// <summary>
            /// Classifies a finished gesture by its total translation. Zero is a click; otherwise
            /// the larger axis wins and its sign picks the direction, with equal magnitudes counted
            /// as vertical. For example, (-30, 10) gives SlidingLeft and (0, 5) gives SlidingDown.
            /// </summary>
            public static ManipulationType GetManipulationType(this ManipulationCompletedEventArgs e)
            {
                if (e.TotalManipulation.Translation == Zero)
                {
                    return ManipulationType.Click;
                }
                else
                {
                    if (Math.Abs(e.TotalManipulation.Translation.X) > Math.Abs(e.TotalManipulation.Translation.Y))
                    {
                        if (e.TotalManipulation.Translation.X < 0)
                            return ManipulationType.SlidingLeft;
                        else
                            return ManipulationType.SlidingRight;
                    }
                    else
                    {
                        if (e.TotalManipulation.Translation.Y < 0)
                            return ManipulationType.SlidingUp;
                        else
                            return ManipulationType.SlidingDown;
                    }
                }
            }
        }
    }
}
