/*
 * Turns a typed code string into candidate words and commits them, using one static word library
 * that every controller shares. NewTurn splits the input into already-committed text and a
 * trailing code of lowercase letters and dots. It looks up every prefix of that code and raises
 * InputChanged with the candidates. When no code is left it reports completion and records the
 * committed phrase in the user dictionary. The library loads a system dictionary for each input
 * mode from an app resource and a user dictionary from isolated storage, which is written back
 * when the app is deactivated or closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Text.RegularExpressions;
using Microsoft.Phone.Shell;

namespace CalneNex.WindowsPhone.Controls
{
    public class DictionaryController
    {
        /// <summary>
        /// Static, so every controller and every ImeControl share one set of loaded dictionaries
        /// and caches; a mode change made anywhere reloads it for all of them.
        /// </summary>
        private static LibraryImpl library = new LibraryImpl();

        /// <summary>
        /// Raised by each NewTurn with the text to display, its candidates and whether the code is
        /// used up.
        /// </summary>
        internal event EventHandler<InputChangedEventArgs> InputChanged;

        public static InputMode InputMode
        {
            get
            {
                return library.InputMode;
            }
        }

        /// <summary>
        /// Codes of the candidates picked since the last single-argument NewTurn, joined in order.
        /// That overload clears it and the two-argument one appends to it, so it lines up with the
        /// committed text when the phrase is learned.
        /// </summary>
        private string realInputCode;
        /// <summary>
        /// Listeners run first. Afterwards, on completion, the picked codes and the committed text
        /// (at least 2 characters) go to TryAdd, so a single picked character is never learned.
        /// </summary>
        private void OnInputChanged(string inputCode, WordItem[] results, bool isCompleted)
        {
            if (this.InputChanged != null)
            {
                this.InputChanged(this, new InputChangedEventArgs(inputCode, results, isCompleted));
            }

            // 自动记忆词库
            if (isCompleted == true && string.IsNullOrEmpty(this.realInputCode) == false && inputCode.Length >= 2)
            {
                library.TryAdd(this.realInputCode, inputCode);
            }
        }

        /// <summary>
        /// Saving is hooked to the app lifetime only when the first lifetime object is a
        /// PhoneApplicationService; otherwise nothing here triggers a save.
        /// </summary>
        static DictionaryController()
        {
            if (Application.Current.ApplicationLifetimeObjects.Count > 0 && Application.Current.ApplicationLifetimeObjects[0] is PhoneApplicationService)
            {
                var phoneService = (PhoneApplicationService)Application.Current.ApplicationLifetimeObjects[0];
                phoneService.Deactivated += (sender, args) => SaveDictionary();
                phoneService.Closing += (sender, args) => SaveDictionary();
            }
        }

        /// <summary>
        /// Does the same as Reload. Calling it early sets hasLoaded, so the first lookup does not
        /// fall back to loading Pinyin.
        /// </summary>
        public static void Preload(InputMode inputMode)
        {
            library.Load(inputMode);
        }

        public static void Reload(InputMode inputMode)
        {
            library.Load(inputMode);
        }

        public static void SaveDictionary()
        {
            library.SaveNow();
        }

        /// <summary>
        /// Entry point for edited code text: clears the picked codes to start a fresh phrase, then
        /// looks up with no candidate chosen.
        /// </summary>
        internal void NewTurn(string inputCode)
        {
            this.realInputCode = string.Empty;
            this.NewTurn(inputCode, null);
        }

        /// <summary>
        /// Splits the text, applies the chosen candidate if there is one, and reports candidates
        /// for every prefix of the code that remains.
        /// </summary>
        internal void NewTurn(string inputCode, WordItem current)
        {
            // The lazy first group takes as little text as it can, so code becomes the longest
            // trailing run of lowercase letters and dots. For example, "你好ni.hao" gives ch "你好"
            // and code "ni.hao"; either part may be empty.
            var match = Regex.Match(inputCode, @"(?<ch>[\s\S]*?)(?<letter>[a-z.]*$)");
            if (match.Success)
            {
                // The groups are named, but since there are no unnamed groups they are numbered 1
                // and 2 in order.
                var ch = match.Groups[1].Value;
                var code = match.Groups[2].Value;

                // 如果是选词状态，则上屏并消除编码
                if (current != null && code.StartsWith(current.InputCode, System.StringComparison.OrdinalIgnoreCase))
                {
                    this.realInputCode += current.InputCode;
                    ch += current.Word;
                    code = code.Substring(current.InputCode.Length);
                }

                List<WordItem> results = new List<WordItem>();
                // Longest prefix first, so exact matches lead. Code "hao" looks up "hao", then
                // "ha", then "h", and appends each result list in that order; an empty code does
                // no lookups.
                for (int i = code.Length; i > 0; i--)
                {
                    results.AddRange(library.FilterWordItems(code.Substring(0, i)));
                }

                // Completed exactly when the code is used up. The reported text is what is left to
                // show: committed words plus leftover code.
                this.OnInputChanged(ch + code, results.ToArray(), code.Length == 0);
            }
        }

        /// <summary>
        /// Keeps raw dictionaries that map a code to comma-separated words, and builds WordItem
        /// arrays for a code lazily on first lookup.
        /// </summary>
        class LibraryImpl
        {
            public InputMode InputMode { get; private set; }

            /// <summary>
            /// Serves as the candidate list for the code "." and also as the separators TryAdd uses
            /// to split a committed phrase into segments.
            /// </summary>
            private string[] rawPunctuation = new string[] { "。", "，", "、", "；", "：", "？", "！", "…", "—", "·", "ˉ", "ˇ", "¨", "‘", "’", "“", "”", "々", "～", "‖", "∶", "＂", "＇", "｀", "｜", "〃", "〔", "〕", "〈", "〉", "《", "》", "「", "」", "『", "』", "．", "〖", "〗", "【", "】", "（", "）", "［", "］", "｛", "｝" };
            private Dictionary<string, string> rawSystem = new Dictionary<string, string>();
            private WordItem[] cachePunctuation;
            private Dictionary<string, WordItem[]> cacheSystem = new Dictionary<string, WordItem[]>();
            private Dictionary<string, string> rawUser = new Dictionary<string, string>();
            private Dictionary<string, WordItem[]> cacheUser = new Dictionary<string, WordItem[]>();
            /// <summary>
            /// False until Load runs; FilterWordItems then loads Pinyin on demand.
            /// </summary>
            private bool hasLoaded = false;

            /// <summary>
            /// Builds the punctuation candidates once, each with code "." and source Raw, and reads
            /// User.dic if it exists. The user dictionary is read only here, not on mode changes.
            /// </summary>
            public LibraryImpl()
            {
                var punctuation = new List<WordItem>();
                foreach (var word in this.rawPunctuation)
                {
                    punctuation.Add(new WordItem(".", word, WordSource.Raw));
                }
                this.cachePunctuation = punctuation.ToArray();

                using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (iso.FileExists("User.dic"))
                    {
                        using (var isoStream = new IsolatedStorageFileStream("User.dic", FileMode.Open, iso))
                        {
                            using (var isoReader = new StreamReader(isoStream, Encoding.UTF8))
                            {
                                LoadDict(isoReader.ReadToEnd(), ref this.rawUser);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Replaces only the system side, so user entries and their cache survive a mode
            /// change. The resource is named after the enum value; for example, Wubi reads
            /// Dictionaries/Wubi.dic.
            /// </summary>
            public void Load(InputMode inputMode)
            {
                this.InputMode = inputMode;
                this.rawSystem.Clear();
                this.cacheSystem.Clear();

                using (var stream = Application.GetResourceStream(new System.Uri("InputToolkit;component/Dictionaries/" + inputMode.ToString() + ".dic", System.UriKind.Relative)).Stream)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        LoadDict(reader.ReadToEnd(), ref this.rawSystem);
                    }
                }

                this.hasLoaded = true;
            }

            /// <summary>
            /// Returns user candidates, then system candidates, for the exact code, or an empty
            /// array when neither dictionary has it. The "." code returns before any dictionary is
            /// loaded.
            /// </summary>
            public WordItem[] FilterWordItems(string inputCode)
            {
                if (inputCode == ".")
                {
                    return this.cachePunctuation;
                }

                if (this.hasLoaded == false)
                {
                    this.Load(InputMode.Pinyin);
                }

                // 加载用户词库
                if (this.cacheUser.ContainsKey(inputCode) == false && this.rawUser.ContainsKey(inputCode))
                {
                    var items = new List<WordItem>();
                    foreach (var word in this.rawUser[inputCode].Split(','))
                    {
                        items.Add(new WordItem(inputCode, word, WordSource.User));
                    }
                    this.cacheUser.Add(inputCode, items.ToArray());
                }

                // 加载系统词库
                if (this.cacheSystem.ContainsKey(inputCode) == false && this.rawSystem.ContainsKey(inputCode))
                {
                    var items = new List<WordItem>();
                    foreach (var word in this.rawSystem[inputCode].Split(','))
                    {
                        items.Add(new WordItem(inputCode, word, WordSource.System));
                    }
                    this.cacheSystem.Add(inputCode, items.ToArray());
                }

                var results = cacheUser.ContainsKey(inputCode) ? new List<WordItem>(cacheUser[inputCode]) : new List<WordItem>();
                if (cacheSystem.ContainsKey(inputCode))
                {
                    results.AddRange(this.cacheSystem[inputCode]);
                }
                return results.ToArray();
            }

            /// <summary>
            /// Overwrites User.dic with one "code words" line per entry, CRLF-separated and in
            /// UTF-8, which is the layout LoadDict parses.
            /// </summary>
            public void SaveNow()
            {
                using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var isoStream = new IsolatedStorageFileStream("User.dic", FileMode.Create, iso))
                    {
                        using (var isoWriter = new StreamWriter(isoStream, Encoding.UTF8))
                        {
                            isoWriter.NewLine = "\r\n";
                            foreach (var pair in this.rawUser)
                            {
                                isoWriter.WriteLine(pair.Key + " " + pair.Value);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Learns a committed phrase. The picked codes are split at dots and the phrase at
            /// punctuation, and each code segment is paired with the phrase segment at the same
            /// index; if the counts differ, nothing is learned. For example, codes "nihao" (picked
            /// as "ni" then "hao") and phrase "你好" form one pair.
            /// </summary>
            public void TryAdd(string inputCode, string word)
            {
                var inputCodes = inputCode.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                var words = word.Split(this.rawPunctuation, StringSplitOptions.RemoveEmptyEntries);
                if (inputCodes.Length == words.Length)
                {
                    for (int i = 0; i < inputCodes.Length; i++)
                    {
                        // Segments of a single character are skipped.
                        if (words[i].Length >= 2)
                        {
                            var filtered = this.FilterWordItems(inputCodes[i]);
                            // If either dictionary already offers the word for that code, nothing
                            // changes.
                            if (filtered.FirstOrDefault(p => p.Word == words[i]) == null)
                            {
                                // The new word goes first, followed by the existing user words for
                                // that code; system words are not copied into the user entry.
                                var results = filtered.Where(current => current.Source == WordSource.User).Select(current => current.Word).ToList();
                                results.Insert(0, words[i]);
                                this.rawUser[inputCodes[i]] = string.Join(",", results.ToArray());

                                // 失效旧词库
                                if (this.cacheUser.ContainsKey(inputCodes[i]))
                                {
                                    this.cacheUser.Remove(inputCodes[i]);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Splits the text into CRLF lines and keeps a line only if one space splits it into
            /// exactly two parts, so words containing spaces are dropped. Keys are lowercased, and
            /// a key that appears twice makes Dictionary.Add throw.
            /// </summary>
            private static void LoadDict(string str, ref Dictionary<string, string> dictionary)
            {
                foreach (string line in str.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] items = line.Split(' ');
                    if (items.Length == 2)
                    {
                        dictionary.Add(items[0].ToLowerInvariant(), items[1]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Carries one NewTurn result: the text to show or commit, its candidates, and whether the code
    /// is used up.
    /// </summary>
    internal class InputChangedEventArgs : EventArgs
    {
        public string InputCode { get; private set; }

        public WordItem[] Words { get; private set; }

        public bool IsCompleted { get; private set; }

        public InputChangedEventArgs(string inputCode, WordItem[] words, bool isCompleted)
        {
            this.InputCode = inputCode;
            this.Words = words;
            this.IsCompleted = isCompleted;
        }
    }
}
