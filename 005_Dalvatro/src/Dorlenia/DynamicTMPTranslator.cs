/*
 * Connects DynamicTranslator to a TextMeshPro text on the same object, reading the key from it and
 * writing the translation back.
 */
using TMPro;
using UnityEngine;

namespace Dorlenia
{
    [AddComponentMenu("Dorlenia/Core/Localization/DynamicTMPTranslator")]
    [RequireComponent(typeof(TMP_Text))]
    public class DynamicTMPTranslator : DynamicTranslator
    {
        private TMP_Text textComponent;

        /// <summary>
        /// Looks up the TMP_Text on first use and caches it; SetText relies on that cache, which
        /// the base Awake fills by calling this first.
        /// </summary>
        protected override string GetText()
        {
            if (textComponent == null)
            {
                textComponent = gameObject.GetComponent<TMP_Text>();
                if (textComponent == null)
                    throw new System.Exception("DynamicTMPTranslator require a TMP_Text to work");
            }
            return textComponent.text;
        }

        protected override void SetText(string message)
        {
            textComponent.text = message;
        }
    }
}
