/*
 * Shared setup for the tests: the Phone collection runs them against one PhoneApp fixture, which
 * starts and ends with no User.dic and makes the single Application holding a
 * PhoneApplicationService. PhonePage attaches an ImeControl to a focused TextBox and reads the
 * pending code and the candidate words from the bar.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalneNex.WindowsPhone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace InputToolkit.Tests
{
    // DictionaryController and Application.Current are static: one app for all the tests, which run one at a time
    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneApp>
    {
    }

    public class PhoneApp : IDisposable
    {
        public PhoneApp()
        {
            RemoveUserDictionary();
            // Phone.Deactivate and Phone.Close reach only PhoneApplicationService objects in
            // Application.Current's lifetime objects.
            new Application().ApplicationLifetimeObjects.Add(new PhoneApplicationService());
        }

        public static void RemoveUserDictionary()
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.FileExists("User.dic"))
                {
                    iso.DeleteFile("User.dic");
                }
            }
        }

        public void Dispose()
        {
            RemoveUserDictionary();
        }
    }

    // A TextBox with an ImeControl under it, focused, as the example builds them
    public class PhonePage
    {
        public PhonePage()
        {
            this.Ime.TextBox = this.TextBox;
            this.TextBox.Focus();
        }

        public TextBox TextBox { get; } = new TextBox();

        public ImeControl Ime { get; } = new ImeControl();

        public string Code
        {
            get
            {
                return this.Ime.txtInputCode.Text;
            }
        }

        public string[] Words
        {
            get
            {
                // A snapshot: Items is rebuilt from ItemsSource on each read.
                return this.Ime.itemsControl.Items.Cast<WordItem>().Select(item => item.Word).ToArray();
            }
        }
    }
}
