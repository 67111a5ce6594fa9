/*
 * Keeps a text component translated: Awake keeps the component's starting text as the translation
 * key, and each OnEnable or Translate call writes TextManager's translation of that key through
 * the subclass's SetText.
 */
using UnityEngine;

namespace Dorlenia
{
    public abstract class DynamicTranslator : MonoBehaviour
    {
        [Tooltip("if true convert the text in uppercase after the translation")]
        public bool upper;
        string currentLanguage;
        string textLabel;

        protected abstract string GetText();

        protected abstract void SetText(string message);

        void Awake()
        {
            currentLanguage = TextManager.instance.currentLanguage;
            // Only this first read is treated as the key, so later writes of translated text never
            // replace it.
            textLabel = GetText();
        }

        void OnEnable()
        {
            Translate(true);
        }

        public void Translate(bool forceTranslation = false)
        {
            string newLanguage = TextManager.instance.currentLanguage;
            // Skips the work when the language is unchanged; OnEnable and ChangeTranslationKey
            // pass true so they always rewrite the text.
            if (forceTranslation || newLanguage != currentLanguage)
            {
                currentLanguage = newLanguage;
                if (upper)
                    SetText(TextManager.Translate(textLabel).ToUpperInvariant());
                else
                    SetText(TextManager.Translate(textLabel));
            }
        }

        public void ChangeTranslationKey(string newKey)
        {
            textLabel = newKey;
            Translate(true);
        }

    }
}
