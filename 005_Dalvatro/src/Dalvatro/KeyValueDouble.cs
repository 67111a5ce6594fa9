/*
 * Row with one label and two KeyValueField children. Each per-field setter and getter takes a bool
 * that routes the call to the first field when true and to the second when false.
 */
using TMPro;
using UnityEngine;

namespace Dalvatro
{
    public class KeyValueDouble : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text keyText;
        [SerializeField]
        private KeyValueField firstField;
        [SerializeField]
        private KeyValueField secondField;

        public void SetKey(string key)
        {
            keyText.text = key;
        }

        public void SetSubKey(string key, bool first)
        {
            if (first)
                firstField.SetKey(key);
            else
                secondField.SetKey(key);
        }

        /// <summary>
        /// withoutNotify defaults to false here, the reverse of KeyValueField.SetValue. So by
        /// default, setting a value through this row raises the input field's change events.
        /// </summary>
        public void SetValue(string value, bool first, bool withoutNotify = false)
        {
            if (first)
                firstField.SetValue(value, withoutNotify);
            else
                secondField.SetValue(value, withoutNotify);
        }

        public string GetValue(bool first)
        {
            return first ? firstField.GetValue() : secondField.GetValue();
        }

        public void SetInteractable(bool interactable, bool first)
        {
            if (first)
                firstField.SetInteractable(interactable);
            else
                secondField.SetInteractable(interactable);
        }
    }
}
