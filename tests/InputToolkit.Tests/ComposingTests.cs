/*
 * Checks composing: letters build a code with candidates, and Space inserts the first candidate at
 * the caret and clears both the code and the list.
 */
using StandIn;
using Xunit;

namespace InputToolkit.Tests
{
    [Collection("Phone")]
    public class ComposingTests
    {
        [Fact]
        public void CodeListsWordsAndSpacePutsTheFirstAtTheCaret()
        {
            var page = new PhonePage();
            page.TextBox.Text = "[]";
            page.TextBox.SelectionStart = 1;

            Phone.Type("nihao");
            Assert.Equal("nihao", page.Code);
            Assert.Equal(new[] { "你好", "你" }, page.Words[0..2]);

            Phone.Type(" ");
            Assert.Equal("[你好]", page.TextBox.Text);
            // Caret after '[你好': 1 + 2 = 3, still inside the brackets.
            Assert.Equal(3, page.TextBox.SelectionStart);
            Assert.Equal(string.Empty, page.Code);
            Assert.Empty(page.Words);

            // the longest code that has a word is picked, the rest of the code stays
            Phone.Type("zhongguoren ");
            // The picked word stands in the code ahead of the letters still to match.
            Assert.Equal("中国ren", page.Code);
            Assert.Equal("人", page.Words[0]);

            Phone.Type(" ");
            Assert.Equal("[你好中国人]", page.TextBox.Text);
            Assert.Equal(string.Empty, page.Code);
        }
    }
}
