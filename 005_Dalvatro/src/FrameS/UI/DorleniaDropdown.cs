/*
 * Wraps a TMP_Dropdown behind a small API. It forwards user selections to OnValueChanged and
 * offers helpers for options, value, caption, interactivity and raycast focus.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FrameS.UI
{
	public class DorleniaDropdown : MonoBehaviour
	{
		[SerializeField] TMP_Dropdown dropdown;
		[SerializeField] TMP_Text captionText;
		[SerializeField] Graphic captionImage;
		[SerializeField] Image arrow;
		public UnityEvent<int> OnValueChanged;

		void Awake()
		{
			// User changes reach OnValueChanged through this listener. SetValue below bypasses it.
			dropdown.onValueChanged.AddListener(x => { OnValueChanged.Invoke(x); });
		}

		void OnDestroy()
		{
			// Removes every listener on the inner dropdown, including any added from outside.
			dropdown.onValueChanged.RemoveAllListeners();
		}

		public void SetFocusable(bool value)
		{
			// Covers inactive children too. False makes every graphic ignore raycasts, so clicks
			// pass through.
			foreach (var comp in GetComponentsInChildren<Graphic>(true))
			{
				comp.raycastTarget = value;
			}
		}

		public void SetInteractable(bool value)
		{
			dropdown.interactable = value;
		}

		public void SetCaption(string text)
		{
			captionText.text = text;
		}

		public void SetOptions(List<string> texts, List<Sprite> sprites = null)
		{
			dropdown.ClearOptions();

			if (texts != null && sprites != null)
			{
				// A mismatch is only logged. Extra items are dropped, e.g. 3 texts and 2 sprites
				// give 2 options.
				if (texts.Count != sprites.Count)
				{
					Debug.LogError($"Mismatching text {texts.Count} and sprites {sprites.Count} number");
				}

				for (int i = 0, max = Math.Min(texts.Count, sprites.Count); i < max; i++)
				{
					dropdown.options.Add(new TMP_Dropdown.OptionData(texts[i]) { image = sprites[i] });
				}
			}
			else if (texts != null)
			{
				dropdown.AddOptions(texts);
			}
			else if (sprites != null)
			{
				dropdown.AddOptions(sprites);
			}
			else
			{
				Debug.LogError("SetOptions(null, null) not admitted");
			}
		}

		public void AddOption(string text, Sprite sprite)
		{
			// Rejects an option with neither text nor sprite; one of the two is enough.
			if (text == null && sprite == null)
				return;
			dropdown.options.Add(new TMP_Dropdown.OptionData(text) { image = sprite });
		}

		public void ClearOptions()
		{
			dropdown.ClearOptions();
		}

		public void SetValue(int val)
		{
			// Sets the value without firing events, then refreshes the shown caption.
			dropdown.SetValueWithoutNotify(val);
			dropdown.RefreshShownValue();
		}

		public int GetValue()
		{
			return dropdown.value;
		}

		public string GetValueByOptionIndex(int id)
		{
			// Indexes options directly, so an index outside the list throws.
			return dropdown.options[id].text;
		}
	}
}
