/*
 * KeyValueField with one extra text label, set through SetSecondText.
 */
using TMPro;
using UnityEngine;

namespace Dalvatro
{
    public class KeyValueText : KeyValueField
    {
        [SerializeField]
        private TMP_Text secondText;

        public void SetSecondText(string secondText)
        {
            this.secondText.text = secondText;
        }
    }
}
