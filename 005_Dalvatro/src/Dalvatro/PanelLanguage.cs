/*
 * Panel with a dropdown for the procedure language, stored in PlayerPrefs under its own key
 * separately from TextManager's UI language. Awake fills the dropdown with the language database
 * codes, and each enable selects the stored code. Every dropdown change is written back at once.
 * The static getter falls back to the current UI language while nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameS;
using Dorlenia;
using UnityEngine;
using Dorlenia.UI;

namespace Dalvatro
{
    public class PanelLanguage : AbstractPanel
    {
        [SerializeField]
        private InitializerDropdownAllLanguages procLanguageDropdown;

        private const string
            PROCEDURE_LANGUAGE_KEY = "procedureLanguage";

        /// <summary>
        /// Kept in the same order as the dropdown options, so a code's list index equals its
        /// dropdown value.
        /// </summary>
        List<string> langCodeList;

        void Awake()
        {
            InitLanguage();
        }

        void OnEnable()
        {
            SetLanguage();
        }

        #region language
        private void InitLanguage()
        {
            langCodeList = GenericSettings<LanguageDatabase>.instance.languageDictionary.Keys.ToList();
            this.procLanguageDropdown.onChangeLanguage += OnLanguageChange;
            this.procLanguageDropdown.SetOptions(langCodeList);
            this.procLanguageDropdown.Init();
        }

        public static string GetCurrentSetLanguage()
        {
            return PlayerPrefs.GetString(PROCEDURE_LANGUAGE_KEY, GenericSettings<TextManager>.instance.currentLanguage);
        }

        /// <summary>
        /// On the first enable with no stored key, the current UI language is stored and nothing is
        /// selected, so the dropdown keeps the state Init gave it. An unknown stored code logs an
        /// error and selects index 0. For example, with codes [en, it] and "de" stored, IndexOf
        /// gives -1 and option 0 is chosen.
        /// </summary>
        private void SetLanguage()
        {
            if (!PlayerPrefs.HasKey(PROCEDURE_LANGUAGE_KEY))
            {
                PlayerPrefs.SetString(PROCEDURE_LANGUAGE_KEY, GenericSettings<TextManager>.instance.currentLanguage);
                return;
            }
            var lang = PlayerPrefs.GetString(PROCEDURE_LANGUAGE_KEY, GenericSettings<TextManager>.instance.currentLanguage);
            var index = langCodeList.IndexOf(lang);
            if(index<0)
            {
                Debug.LogError("Cannot select language \""+ lang + "\", not present in the language database");
                this.procLanguageDropdown.SetValue(0);
                return;
            }
            this.procLanguageDropdown.SetValue(index);
        }

        private void OnLanguageChange(string langCode)
        {
            PlayerPrefs.SetString(PROCEDURE_LANGUAGE_KEY, langCode);
        }
        #endregion

        public override void Open()
        {
            this.gameObject.SetActive(true);
        }

        public override void Close()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// activeInHierarchy is false while any parent is inactive, even if this panel's own object
        /// is active.
        /// </summary>
        public override bool IsOpen()
        {
            return this.gameObject.activeInHierarchy;
        }
    }
}
