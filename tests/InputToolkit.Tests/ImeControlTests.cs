/*
 * Checks key handling and the candidate bar: Back edits the code until it is empty and then edits
 * the TextBox, Enter commits the raw letters, and with no code punctuation comes out full-width
 * while Space and Enter reach the TextBox. The bar shows only while its TextBox is focused and
 * IsEnabled is true, keys pass straight through when disabled, and the double button swaps the
 * one- and two-row layouts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalneNex.WindowsPhone.Controls;
using StandIn;
using Xunit;

namespace InputToolkit.Tests
{
    [Collection("Phone")]
    public class ImeControlTests
    {
        [Fact]
        public void EditingKeysWithAndWithoutCode()
        {
            var page = new PhonePage();
            // Back with a code removes its last letter: nih becomes ni.
            Phone.Type("nih<");
            Assert.Equal("ni", page.Code);
            Assert.Equal("你", page.Words[0]);

            Phone.Type("<<");
            Assert.Equal(string.Empty, page.Code);
            Assert.Empty(page.Words);

            // Space with no candidates keeps the code, other keys are swallowed
            Phone.Type("vvv ,");
            Assert.Equal("vvv", page.Code);
            Assert.Equal(string.Empty, page.TextBox.Text);

            // Three Backs clear vvv; Enter then commits the letters wo as typed, with no line
            // break.
            Phone.Type("<<<wo>");
            Assert.Equal("wo", page.TextBox.Text);
            Assert.Equal(string.Empty, page.Code);

            // Selects the o, which the comma replaces.
            page.TextBox.SelectionStart = 1;
            page.TextBox.SelectionLength = 1;
            Phone.Type(",");
            // A comma with no code gives the full-width comma.
            Assert.Equal("w，", page.TextBox.Text);

            // With no code, Space and Enter edit the TextBox as plain keys.
            Phone.Type(" >");
            Assert.Equal("w， " + Environment.NewLine, page.TextBox.Text);
        }

        [Fact]
        public void PeriodListsPunctuation()
        {
            var page = new PhonePage();
            Phone.Type(".");
            Assert.Equal(".", page.Code);
            Assert.Equal(new[] { "。", "，" }, page.Words[0..2]);

            Phone.Type(" ");
            Assert.Equal("。", page.TextBox.Text);
        }

        [Fact]
        public void BarShowsWithItsTextBoxAndFollowsIsEnabledAndTextBox()
        {
            var textBox = new TextBox();
            var other = new TextBox();
            var ime = new ImeControl { TextBox = textBox };
            Assert.Equal(Visibility.Collapsed, ime.Visibility);

            textBox.Focus();
            Assert.Equal(Visibility.Visible, ime.Visibility);
            other.Focus();
            Assert.Equal(Visibility.Collapsed, ime.Visibility);

            textBox.Focus();
            ime.IsEnabled = false;
            Assert.Equal(Visibility.Collapsed, ime.Visibility);
            // Disabled, the bar lets letters through as plain text.
            Phone.Type("ab");
            Assert.Equal("ab", textBox.Text);

            ime.IsEnabled = true;
            Assert.Equal(Visibility.Visible, ime.Visibility);
            Phone.Type("ni ");
            Assert.Equal("ab你", textBox.Text);

            ime.TextBox = other;
            // textBox still has focus but is no longer attached, so c goes in as a plain letter.
            Phone.Type("c");
            Assert.Equal("ab你c", textBox.Text);
            other.Focus();
            Phone.Type("ni ");
            Assert.Equal("你", other.Text);
            Assert.Equal(Visibility.Visible, ime.Visibility);

            // a TextBox given while disabled is attached once, when enabled: each key counts once
            ime.IsEnabled = false;
            ime.TextBox = textBox;
            ime.IsEnabled = true;
            textBox.Focus();
            Phone.Type("ni ");
            Assert.Equal("ab你c你", textBox.Text);
        }

        [Fact]
        public void DoubleButtonTogglesTheTwoRowLayout()
        {
            var page = new PhonePage();
            var ime = page.Ime;
            // Focus is moved away first, so the next assertion shows the tap returns it to the
            // attached TextBox.
            new TextBox().Focus();

            Phone.Tap(ime.btnDouble);
            Assert.Same(page.TextBox, FocusManager.GetFocusedElement());
            Assert.Equal(Visibility.Visible, ime.Visibility);
            Assert.Equal(new[] { 130.0, 60, 130, 130 }, new[] { ime.scrollViewer.Height, ime.scrollViewer.Padding.Bottom, ime.txtInputCode.Margin.Bottom, ime.btnDouble.Margin.Bottom });

            Phone.Tap(ime.btnDouble);
            Assert.Equal(new[] { 70.0, 0, 70, 70 }, new[] { ime.scrollViewer.Height, ime.scrollViewer.Padding.Bottom, ime.txtInputCode.Margin.Bottom, ime.btnDouble.Margin.Bottom });
        }
    }
}
