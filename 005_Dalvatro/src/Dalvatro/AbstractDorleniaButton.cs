/*
 * Button base whose label and left icon properties write straight through to serialized TMP text
 * and Image components. Its click listeners go to a public UnityEvent that subclasses must raise.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Dalvatro
{
    public abstract class AbstractDorleniaButton : AbstractButton
    {
        [SerializeField]
        private Image leftIconImage;
        [SerializeField]
        private TMP_Text labelTextMeshPro;

        private string label;
        public string Label
        {
            get => label;
            set
            {
                label = value;
                labelTextMeshPro.text = value;
            }
        }

        private Sprite leftIcon;
        public Sprite LeftIconSprite
        {
            get => leftIcon;
            set
            {
                leftIcon = value;
                leftIconImage.sprite = value;
            }
        }

        public UnityEvent OnClick;

        /// <summary>
        /// Sets raycastTarget on every Graphic on this object and its children, inactive ones
        /// included, so false stops the whole button from catching pointer hits.
        /// </summary>
        public void SetFocusable(bool value)
        {
            var targets = GetComponentsInChildren<Graphic>(true);
            foreach (var t in targets)
            {
                t.raycastTarget = value;
            }
        }

        /// <summary>
        /// Does nothing when OnClick is null, as RemoveOnClickListener also does.
        /// </summary>
        public override void AddOnClickListener(UnityAction action)
        {
            OnClick?.AddListener(action);
        }

        public override void RemoveOnClickListener(UnityAction action)
        {
            OnClick?.RemoveListener(action);
        }
    }
}
