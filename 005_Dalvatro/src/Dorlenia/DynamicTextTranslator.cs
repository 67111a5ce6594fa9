/*
 * Connects DynamicTranslator to a legacy UI Text on the same object, reading the key from it and
 * writing the translation back.
 */
using UnityEngine;

namespace Dorlenia
{
    [AddComponentMenu("Dorlenia/Core/Localization/DynamicTextTranslator")]
    [RequireComponent(typeof(UnityEngine.UI.Text))]
    public class DynamicTextTranslator : DynamicTranslator
    {
        private UnityEngine.UI.Text textComponent;

        /// <summary>
        /// Looks up the Text on first use and caches it; SetText relies on that cache, which the
        /// base Awake fills by calling this first.
        /// </summary>
        protected override string GetText()
        {
            if (textComponent == null)
            {
                textComponent = gameObject.GetComponent<UnityEngine.UI.Text>();
                if (textComponent == null)
                    throw new System.Exception("DynamicTextTranslator require a Text to work");
            }
            return textComponent.text;
        }

        protected override void SetText(string message)
        {
            textComponent.text = message;
        }
    }
}
