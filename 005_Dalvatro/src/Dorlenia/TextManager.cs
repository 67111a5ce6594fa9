/*
 * Loads per-language text assets of "key;value" rows into dictionaries and translates keys through
 * them. Init picks the starting language (saved preference, else the system language mapped
 * through LanguageDatabase, else the first language) and calls SetLanguage. SetLanguage rebuilds
 * fullDictionary, and defaultDictionary when fallbackToDefault is set, through InitLanguage, which
 * also merges any runtime dictionary for the current language. Translate tries the current
 * dictionary, then the default one, then returns the key, and finally applies string.Format.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia
{
    public class TextManager : GenericSettings<TextManager>
    {
        [Serializable]
        public class LanguageData
        {
            public string languageCode;
            public TextAsset[] assets;
        }

        /// <summary>
        /// Entries added through AddRuntimeDictionary; InitLanguage unescapes their values and lets
        /// them override keys from the text assets.
        /// </summary>
        public class RuntimeLanguageData
        {
            public string languageCode;
            public Dictionary<string, string> dict = new Dictionary<string, string>();
        }

        char[] rowSeparator = new char[] { '\n' };
        char[] unwantedWindowsCR = new char[] { '\r' };

        [Tooltip("Separator(s) between Key and Value in each text row")]
        public string[] keyValueSeparators = new string[] { ";" };

        [Tooltip("If true when key is not found in current language search for it in the default language")]
        public bool fallbackToDefault;

        [Tooltip("Supported languages, first one is also the default used for missing languages")]
        public List<LanguageData> languages = new List<LanguageData>();

        public string currentLanguage { get; private set; }

        Dictionary<string, string> fullDictionary = new Dictionary<string, string>();
        Dictionary<string, string> defaultDictionary = new Dictionary<string, string>();
        List<RuntimeLanguageData> runtimeLanguages = new List<RuntimeLanguageData>();

        private const string PREFS_APP_LANGUAGE = "app_language";

        /// <summary>
        /// Example: with no saved preference and the system set to French, "fr" is used if
        /// LanguageDatabase maps French; a saved "de" always takes precedence over both.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if (languages.Count == 0)
            {
                Debug.LogError($"TextManager with an empty languages list");
                return;
            }
            var startingLanguage = languages[0].languageCode;
            if (LanguageDatabase.instance == null)
            {
                Debug.LogError("Missing LanguageDatabase");
            }
            else
            {
                if (LanguageDatabase.instance.systemLanguageDictionary.TryGetValue(Application.systemLanguage, out var lang))
                    startingLanguage = lang.languageCode;
            }
            var appLanguage = PlayerPrefs.GetString(PREFS_APP_LANGUAGE, startingLanguage);
            SetLanguage(appLanguage);
        }

        /// <summary>
        /// currentLanguage is stored and saved even when no LanguageData has that code; the texts
        /// then come from languages[0], while runtime data for the stored code is still merged.
        /// </summary>
        public void SetLanguage(string language)
        {
            currentLanguage = language;
            PlayerPrefs.SetString(PREFS_APP_LANGUAGE, currentLanguage);
            var data = languages.Find((LanguageData x) => x.languageCode == language);

            if (data == null)
            {
                if (languages.Count == 0)
                    Debug.LogWarning($"TextManager with an empty languages list");
                else
                    data = languages[0];
            }

            var errors = 0;
            fullDictionary = InitLanguage(data, ref errors);
            if (fallbackToDefault)
                defaultDictionary = InitLanguage(languages[0], ref errors);
        }

        /// <summary>
        /// Add a runtime languages.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="update">if true and data.languageCode is equal to currentLanguage call SetLanguage(currentLanguage) to update the current texts</param>
        public void AddRuntimeDictionary(RuntimeLanguageData data, bool update = true)
        {
            // InitLanguage uses Find, which returns the first match, so only the first runtime
            // dictionary added for a language code is ever merged.
            runtimeLanguages.Add(data);
            if (update && data.languageCode == currentLanguage)
                SetLanguage(currentLanguage);
        }

        /// <summary>
        /// Each row is trimmed of '\r' and split on the separators; rows with fewer than two parts
        /// are dropped, and the value is everything after the key plus one character. Example:
        /// "menu.play;Play; now\r" gives key "menu.play" and value "Play; now". A repeated key
        /// keeps its first value and counts an error. A null data still returns the runtime
        /// entries.
        /// </summary>
        Dictionary<string, string> InitLanguage(LanguageData data, ref int errors)
        {
            var dict = new Dictionary<string, string>();

            if (data != null)
            {
                if (data.assets.Length == 0)
                    Debug.Log($"Empty language {data.languageCode}, fallback to default language");
                foreach (var asset in data.assets)
                {
                    // A missing or blank asset is counted as an error and skipped, so the other
                    // assets of the language still load.
                    if (asset == null || string.IsNullOrWhiteSpace(asset.text))
                    {
                        Debug.LogError($"missing assets file in {data.languageCode}");
                        errors++;
                        continue;
                    }

                    var rows = asset.text.Split(rowSeparator, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var CRText in rows)
                    {
                        //rows may end with '\r' when the file uses '\r\n' as newline
                        var text = CRText.TrimEnd(unwantedWindowsCR);
                        var split = text.Split(keyValueSeparators, StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length > 1)
                        {
                            var key = split[0];
                            var value = text.Substring(key.Length + 1);
                            value = IOUtility.UnescapeSpecialCharacters(value);
                            if (dict.ContainsKey(key))
                            {
                                Debug.LogError($"duplicate text key : {key} in {data.languageCode} found in {asset.name}");
                                errors++;
                            }
                            else
                            {
                                dict[key] = value;
                            }
                        }
                    }
                }
            }

            var runtimeLanguage = runtimeLanguages.Find(x => x.languageCode == currentLanguage);
            if (runtimeLanguage != null)
            {
                foreach (var entry in runtimeLanguage.dict)
                {
                    var value = IOUtility.UnescapeSpecialCharacters(entry.Value);
                    dict[entry.Key] = value;
                }
            }
            return dict;
        }

        /// <summary>
        /// Compares every language's key set with the first language that has assets and counts the
        /// differences. An empty language is skipped before isFirstLanguage is cleared, so if the
        /// first one is empty the next becomes the reference. A single missing key out of ten gives
        /// two errors: one for the count mismatch and one for the key itself.
        /// </summary>
        void CheckAll()
        {
            var errors = 0;
            var referenceDict = new Dictionary<string, string>();
            bool isFirstLanguage = true;

            foreach (var data in languages)
            {
                var testDict = new Dictionary<string, string>();

                if (data.assets.Length == 0)
                {
                    Debug.LogWarning($"empty language {data.languageCode}");
                    errors++;
                    continue;
                }

                if (isFirstLanguage)
                {
                    testDict = InitLanguage(data, ref errors);
                    referenceDict = testDict;
                    Debug.Log($"reference language {data.languageCode} keys {referenceDict.Count}");
                }
                else
                {
                    testDict = InitLanguage(data, ref errors);
                    Debug.Log($"checking language {data.languageCode} keys {testDict.Count}");
                    if (referenceDict.Count != testDict.Count)
                    {
                        Debug.LogWarning($"key count mismatch in '{data.languageCode}', expected {referenceDict.Count} available {testDict.Count}");
                        errors++;
                    }
                    foreach (var key in referenceDict.Keys)
                    {
                        if (!testDict.ContainsKey(key))
                        {
                            Debug.LogWarning($"missing key {key} in '{data.languageCode}'");
                            errors++;
                        }
                    }
                    foreach (var key in testDict.Keys)
                    {
                        if (!referenceDict.ContainsKey(key))
                        {
                            Debug.LogWarning($"unexpected extra key {key} in '{data.languageCode}'");
                            errors++;
                        }
                    }
                    // Only languages after the reference are checked against LanguageDatabase.
                    if (LanguageDatabase.instance != null && !LanguageDatabase.instance.languageDictionary.ContainsKey(data.languageCode))
                    {
                        Debug.LogWarning($"missing language {data.languageCode} in LanguageDatabase");
                        errors++;
                    }
                }
                isFirstLanguage = false;
            }

            if (errors > 0)
                Debug.LogError($"{errors} errors found");
            else
                Debug.Log($"no error found");
        }
        [Obsolete("Superseeded by static Translate, will be removed soon")]
        public string translate(string key, params object[] args)
        {
            return InnerTranslate(key, args);
        }

        /// <summary>
        /// Goes through instance, so it needs the TextManager asset to be loaded and initialized.
        /// </summary>
        public static string Translate(string key, params object[] args)
        {
            return instance.InnerTranslate(key, args);
        }

        string InnerTranslate(string key, params object[] args)
        {
            // Returns null or empty keys unchanged, without lookup or formatting.
            if (string.IsNullOrEmpty(key))
                return key;

            string val = null;
            fullDictionary.TryGetValue(key, out val);

            if (val == null)
            {
                if (fallbackToDefault && defaultDictionary != null)
                    defaultDictionary.TryGetValue(key, out val);
                if (val == null)
                {
                    val = key;
                }
            }

            // A call with no extra arguments passes an empty array, not null, so string.Format
            // still runs: "{{" becomes "{", and a value such as "Use {0}" throws FormatException,
            // which is logged while the unformatted value is returned.
            if (args != null)
            {
                try
                {
                    val = string.Format(val, args);

                }
                catch (Exception fe)
                {
                    Debug.LogWarning(fe.Message + "\nFormatting key: " + key + "\nValue= " + val);
                }
            }

            return val;
        }

        /// <summary>
        /// Finds only DynamicTextTranslator components, so DynamicTMPTranslator ones are not
        /// refreshed here, and it calls Translate without forcing, so a component updates only when
        /// its language has changed.
        /// </summary>
        public static void TranslateAllDynamicText()
        {
            try
            {
                var dyns = GameObject.FindObjectsOfType<DynamicTextTranslator>();
                foreach (var d in dyns)
                {
                    d.Translate();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

    }
}
