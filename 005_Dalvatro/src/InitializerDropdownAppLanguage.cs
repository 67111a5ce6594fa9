/*
 * Fills a language dropdown from the languages known to TextManager and switches the app language
 * when the user picks one. Start collects the language codes once, and Init adds one option per
 * code in that same order, so a dropdown index maps straight back into languageCodes. A change can
 * then ask the user to quit the app.
 */
using FrameS.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Dorlenia;
using Dorlenia.UI;

public class InitializerDropdownAppLanguage : MonoBehaviour
{
	[SerializeField] DorleniaDropdown languageDropdown;
	[SerializeField] protected bool quitAfterChange = true;

	protected List<string> languageCodes;

	void Start()
	{
		languageCodes = TextManager.instance.languages.Select(x => x.languageCode).ToList();
		Init();
	}

	public void Init()
	{
		if (languageDropdown != null)
		{
			languageDropdown.ClearOptions();
			foreach (var code in languageCodes)
			{
				// A code that is missing from languageDictionary throws here, because the
				// dictionary indexer is used directly.
				LanguageElement languageElement = LanguageDatabase.instance.languageDictionary[code];
				languageDropdown.AddOption(languageElement.languageName, languageElement.flagIcon);
			}

			// IndexOf returns -1 when the current language is not in the list.
			languageDropdown.SetValue(languageCodes.IndexOf(TextManager.instance.currentLanguage));

			// The listener is added after SetValue, so setting the initial selection cannot call
			// OnChangeLanguage.
			languageDropdown.OnValueChanged.AddListener(OnChangeLanguage);
		}
	}

	protected virtual void OnChangeLanguage(int index)
	{
		TextManager.instance.SetLanguage(languageCodes[index]);

		if (quitAfterChange)
		{
			PopupManager.GetPopup("MainPopup").yesAction += ApplicationExtension.QuitApp;
			PopupManager.GetPopup("MainPopup").Open("EXIT_APP_TO_CHANGE_LANGUAGE", PopupManager.PopupType.choice);
		}
	}
}
