// Stand-in for the TextMeshPro asset's dropdown (TMPro): its options and the chosen value; a change of value raises
// onValueChanged and the caption shows the chosen option. No list is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text;
            public Sprite image;
        }

        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public TMP_Text captionText { get; set; }
        public List<OptionData> options => m_Options;

        public int value { get => m_Value; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool notify)
        {
            int v = Mathf.Clamp(input, 0, Math.Max(0, m_Options.Count - 1));
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(v);
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : "";
        }

        public void AddOptions(List<string> options) { foreach (string o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (Sprite o in options) m_Options.Add(new OptionData { image = o }); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }

        public bool IsExpanded { get; private set; }

        /// <summary>
        /// Only IsExpanded changes here; TMPro's Show also builds and displays the option list.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable()) IsExpanded = true; }
        public void Hide() => IsExpanded = false;
    }
}
