/*
 * Translates once: in its first LateUpdate it treats the current text of every Text and TMP_Text
 * below it, inactive ones included, as a key and replaces it with TextManager's translation, then
 * removes or disables itself. Objects that also carry a DynamicTextTranslator or
 * DynamicTMPTranslator are skipped because those keep their own key. Running it again would use
 * the already translated text as the key, which stays unchanged unless it is a key itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

namespace Dorlenia
{
    [AddComponentMenu("Dorlenia/Core/Localization/TextTranslator")]
    public class TextTranslator : MonoBehaviour
    {
        [Tooltip("if true remove the TextTranslator after first Update cycle (at LateUpdate), if false disable the component without destroying it")]
        public bool selfDestroy = true;

        [Tooltip("if true convert the text in uppercase after the translation")]
        public bool upper;

        void LateUpdate()
        {
            Translate();

            if (selfDestroy)
                Destroy(this);
            else
                enabled = false;
        }

        public void Translate()
        {
            var hasSomethingToTranslate = false;
            // Passing true includes inactive children, so text on hidden panels is translated
            // before they are shown.
            var texts = GetComponentsInChildren<Text>(true);
            foreach (var t in texts)
            {
                if (t.GetComponent<DynamicTextTranslator>() != null)
                    continue;
                if (upper)
                    t.text = TextManager.Translate(t.text).ToUpper();
                else
                    t.text = TextManager.Translate(t.text);
                hasSomethingToTranslate = true;
            }

            var tmpTexts = GetComponentsInChildren<TMP_Text>(true);
            foreach (var t in tmpTexts)
            {
                if (t.GetComponent<DynamicTMPTranslator>() != null)
                    continue;
                if (upper)
                    t.text = TextManager.Translate(t.text).ToUpper();
                else
                    t.text = TextManager.Translate(t.text);
                hasSomethingToTranslate = true;
            }

            // Logs a warning when no eligible text was found, for example when every child text
            // belongs to a dynamic translator.
            if (!hasSomethingToTranslate)
            {
                Debug.LogWarning("Nothing to translate on object " + name, this.gameObject);
            }

        }
    }
}
