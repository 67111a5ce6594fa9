using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component that allows you to display two texts (Language-Region) and a Sprite that represents the flag in one label
/// (Example: -EN-GB , -IT-IT)
/// </summary>
public class LanguageFlagLabel : MonoBehaviour
{
	/// <summary>
	/// Both references must be assigned in the Inspector. The methods below use them without
	/// checks.
	/// </summary>
	[SerializeField] private Image flagImage;
	[SerializeField] private TMP_Text languageText;

	#region public methods

	/// <summary>
	/// Method that allows you to set the flag for the sprite
	/// </summary>
	/// <param name="flagSprite">Represents sprite flag</param>
	public void SetFlagSprite(Sprite flagSprite)
	{
		flagImage.sprite = flagSprite;
	}

	/// <summary>
	/// Method that allows you to set the label text
	/// </summary>
	/// <param name="text">Represent text</param>
	public void SetLanguageText(string text)
	{
		languageText.text = text;
	}

	/// <summary>
	/// Method that allows you to get the label text
	/// </summary>
	/// <returns>Returns a string, that represents the text displayed in the label</returns>
	public string GetLanguageText()
	{
		// Returns whatever the text component currently shows, including its Inspector default if
		// SetLanguageText was never called.
		return languageText.text;
	}
	#endregion
}
