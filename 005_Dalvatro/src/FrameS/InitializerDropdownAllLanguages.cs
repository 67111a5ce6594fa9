using System.Collections.Generic;
using FrameS.UI;
using UnityEngine;
using UnityEngine.Events;
using Dorlenia;

namespace FrameS {
    /// <summary>
    /// Fills a dropdown with languages from a list of codes and reports the chosen code. SetOptions
    /// must run before Init, which looks up each code's name and flag icon in the LanguageDatabase
    /// dictionary and then selects the first option. Option index i maps to languageCodes[i], both
    /// in GetValue and in the onChangeLanguage callback wired in Awake.
    /// </summary>
    public class InitializerDropdownAllLanguages : MonoBehaviour {

        [SerializeField] DorleniaDropdown languageDropdown = null;
        List<string> languageCodes;
        public UnityAction<string> onChangeLanguage;

        void Awake ()
        {
            languageDropdown.OnValueChanged.AddListener ((int x) => {
                onChangeLanguage?.Invoke(OptionIndexToString(x));
            });
        }

        public void Init ()
        {
            languageDropdown.ClearOptions ();
            foreach (var code in languageCodes) {
                // Every code must be a key of languageDictionary, because the dictionary indexer
                // throws on a missing key.
                LanguageElement lang = GenericSettings<LanguageDatabase>.instance.languageDictionary [code];
                languageDropdown.AddOption (lang.languageName, lang.flagIcon);
            }
            SetValue (0);
        }

        public void SetOptions (List<string> languageCodes)
        {
            this.languageCodes = languageCodes;
        }

        string OptionIndexToString (int dropdownIndex)
        {
            return languageCodes [dropdownIndex];
        }

        public string GetValue ()
        {
            return languageCodes [languageDropdown.GetValue ()];
        }

        public void SetValue (int val)
        {
            languageDropdown.SetValue (val);
        }
    }
}
