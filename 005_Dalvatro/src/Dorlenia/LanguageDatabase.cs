/*
 * Holds the list of supported languages with name, flag and matching system language, and builds
 * two lookup tables from it in Init: one by language code and one by Unity SystemLanguage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Dorlenia
{
    [Serializable]
    public class LanguageElement
    {
        public string languageCode;
        public string languageName;
        public Sprite flagIcon;
        public SystemLanguage systemLanguage = SystemLanguage.English;
    }

    public class LanguageDatabase : GenericSettings<LanguageDatabase>
    {
        public const int menuPosition = 4;

        [SerializeField]
        List<LanguageElement> languageList = new List<LanguageElement>();
        public Dictionary<string, LanguageElement> languageDictionary = new Dictionary<string, LanguageElement>();
        public Dictionary<SystemLanguage, LanguageElement> systemLanguageDictionary = new Dictionary<SystemLanguage, LanguageElement>();

        /// <summary>
        /// Entries that are null or have an empty code are left out; when two entries share a code
        /// or a SystemLanguage, the later one in the list wins.
        /// </summary>
        public override void Init()
        {
            base.Init();
            languageDictionary.Clear();
            foreach (var l in languageList)
            {
                if (l != null && !string.IsNullOrEmpty(l.languageCode))
                {
                    languageDictionary[l.languageCode] = l;
                    systemLanguageDictionary[l.systemLanguage] = l;
                }
            }
        }
    }
}
