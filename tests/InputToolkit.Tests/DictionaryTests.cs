/*
 * Checks the word library through DictionaryController: each InputMode gives its own words, a
 * phrase built from two picks becomes a user word written to User.dic by SaveDictionary and again
 * on Closing, and words saved on Deactivate are read by a freshly made library. Dispose switches
 * back to Pinyin, as the static controller outlives each test.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using CalneNex.WindowsPhone.Controls;
using StandIn;
using Xunit;

namespace InputToolkit.Tests
{
    [Collection("Phone")]
    public class DictionaryTests : IDisposable
    {
        [Fact]
        public void EachInputModeGivesItsOwnWords()
        {
            // Wubi's one-letter code w, typed again after its word, lists that word again
            var page = new PhonePage();
            foreach (var (mode, keys) in new[] { (InputMode.Wubi, "wqiy w w "), (InputMode.Zhengma, "zmya "), (InputMode.Cangjie, "hqi "), (InputMode.Pinyin, "zhong ") })
            {
                page.Ime.InputMode = mode;
                Phone.Type(keys);
                Assert.Equal(mode, DictionaryController.InputMode);
            }

            // Six characters for six Spaces: three from the Wubi keys, then one each from Zhengma,
            // Cangjie and Pinyin.
            Assert.Equal("你人人好我中", page.TextBox.Text);
        }

        [Fact]
        public void WordFromTwoPicksIsLearnedAndSaved()
        {
            var page = new PhonePage();
            // Two Spaces: the first commits 你好 and leaves shijie in the code, the second commits
            // 世界.
            Phone.Type("nihaoshijie  ");
            Assert.Equal("你好世界", page.TextBox.Text);

            Phone.Type("nihaoshijie");
            Assert.Equal("你好世界", page.Words[0]);

            DictionaryController.SaveDictionary();
            Assert.Contains("nihaoshijie 你好世界\r\n", ReadUserDictionary());

            // The file is deleted first, so the next assertion shows Closing wrote it again.
            PhoneApp.RemoveUserDictionary();
            Phone.Close();
            Assert.Contains("nihaoshijie 你好世界\r\n", ReadUserDictionary());
        }

        [Fact]
        public void SavedUserWordsReadBackAtTheNextStart()
        {
            new PhonePage();
            Phone.Type("zhongguodaxue  shijiedaxue  ");
            // Only Deactivate is raised before the fresh library is made.
            Phone.Deactivate();

            // the library as the next start of the app makes it
            var library = typeof(DictionaryController).GetNestedType("LibraryImpl", BindingFlags.NonPublic);
            var next = Activator.CreateInstance(library, true);
            var filter = library.GetMethod("FilterWordItems");
            Assert.Equal("中国大学", ((WordItem[])filter.Invoke(next, new object[] { "zhongguodaxue" }))[0].Word);
            Assert.Equal("世界大学", ((WordItem[])filter.Invoke(next, new object[] { "shijiedaxue" }))[0].Word);
        }

        public void Dispose()
        {
            DictionaryController.Reload(InputMode.Pinyin);
        }

        private static string ReadUserDictionary()
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var reader = new StreamReader(iso.OpenFile("User.dic", FileMode.Open)))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
