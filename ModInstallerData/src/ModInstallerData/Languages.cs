/*
 * Supplies the program's strings by integer ID, read from the language XML entries of
 * ModInstaller.bin. LoadLanguage builds one table that starts from English and is overlaid by the
 * chosen language, then marks it loaded. GetString loads English by itself if nothing was loaded
 * yet. The other getters then swap {key} placeholders for LangRepl values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace ModInstallerData
{
    /// <summary>
    /// User-facing strings from languages/&lt;code&gt;.xml inside ModInstaller.bin.
    /// </summary>
    public static class Languages
    {
        private const string defaultLanguage = "en";

        /// <summary>
        /// Maps ID to text for the loaded language. LoadLanguage swaps in a whole new table and
        /// never edits this one in place.
        /// </summary>
        private static Dictionary<int, string> strings = new Dictionary<int, string>();

        /// <summary>
        /// Stays false until the first LoadLanguage, so the first GetString call triggers a load.
        /// </summary>
        private static bool loaded;

        /// <summary>
        /// Loads the strings of <paramref name="lang"/>; an empty or unknown code takes the system UI
        /// language when ModInstaller.bin has it, else English. Sets <paramref name="lang"/> to the code used.
        /// </summary>
        public static void LoadLanguage(ref string lang)
        {
            Dictionary<string, string> all = GetAllLanguages();
            // For example, if lang is "xx" and the zip has no such file but the system UI language
            // is "de" and it is present, lang becomes "de". Without "de" it becomes "en".
            if (string.IsNullOrEmpty(lang) || !all.ContainsKey(lang))
            {
                string system = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
                lang = all.ContainsKey(system) ? system : defaultLanguage;
            }

            // English is read first and the chosen language is laid over it, so an ID that de.xml
            // lacks still shows its English text.
            Dictionary<int, string> result = ReadStrings(defaultLanguage);
            if (lang != defaultLanguage)
            {
                foreach (KeyValuePair<int, string> s in ReadStrings(lang))
                {
                    result[s.Key] = s.Value;
                }
            }
            // The finished table is assigned in one step, so GetString never sees a half-filled
            // one.
            strings = result;
            loaded = true;
        }

        /// <summary>Language code → display name of every language file in ModInstaller.bin.</summary>
        public static Dictionary<string, string> GetAllLanguages()
        {
            Dictionary<string, string> langs = new Dictionary<string, string>();
            if (!File.Exists(MainDataFile.FilePath))
            {
                return langs;
            }
            using ZipArchive archive = ZipFile.OpenRead(MainDataFile.FilePath);
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Takes only entries under languages/, where the folder name ignores case but the
                // .xml ending must be lower case.
                if (!entry.FullName.StartsWith("languages/", StringComparison.OrdinalIgnoreCase) || !entry.Name.EndsWith(".xml"))
                {
                    continue;
                }
                using Stream stream = entry.Open();
                XElement root = XDocument.Load(stream).Root;
                string code = root?.Attribute("Code")?.Value ?? Path.GetFileNameWithoutExtension(entry.Name);
                langs[code] = root?.Attribute("Name")?.Value ?? code;
            }
            return langs;
        }

        public static string GetString(int id)
        {
            if (!loaded)
            {
                string lang = defaultLanguage;
                LoadLanguage(ref lang);
            }
            // An unknown ID shows as "#" plus its number, for example "#42", instead of failing.
            return strings.TryGetValue(id, out string text) ? text : "#" + id;
        }

        public static string GetString(int id, LangRepl repl)
        {
            return Replace(GetString(id), repl);
        }

        public static string GetLanguageStringReplaced(int id, List<LangRepl> repl)
        {
            string text = GetString(id);
            // The lists are applied in order, so text inserted by one LangRepl can itself be
            // replaced by a later one.
            foreach (LangRepl r in repl)
            {
                text = Replace(text, r);
            }
            return text;
        }

        /// <summary>As above; with <paramref name="newLines"/> the "\n" in the result become the system's line breaks.</summary>
        public static string GetLanguageStringReplaced(int id, bool newLines, List<LangRepl> repl)
        {
            string text = GetLanguageStringReplaced(id, repl);
            return newLines ? text.Replace("\n", Environment.NewLine) : text;
        }

        private static string Replace(string text, LangRepl repl)
        {
            foreach (KeyValuePair<string, string> pair in repl)
            {
                // Every {key} is replaced. Placeholders with no matching key stay in the text.
                text = text.Replace("{" + pair.Key + "}", pair.Value);
            }
            return text;
        }

        private static Dictionary<int, string> ReadStrings(string lang)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();
            // The zip is checked here because MainDataFile.Load opens it without a check.
            if (!File.Exists(MainDataFile.FilePath))
            {
                Logging.Write("Main data file is missing, no strings for " + lang);
                return result;
            }
            XElement root = MainDataFile.Load("languages/" + lang + ".xml")?.Root;
            if (root == null)
            {
                return result;
            }
            foreach (XElement s in root.Elements("String"))
            {
                // String elements without a numeric ID are skipped, and a repeated ID keeps the
                // later text.
                if (int.TryParse(s.Attribute("ID")?.Value, out int id))
                {
                    result[id] = s.Value;
                }
            }
            return result;
        }
    }
}
