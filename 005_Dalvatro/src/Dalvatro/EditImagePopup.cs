/*
 * A popup with no message text and no input field. Every text and input override does nothing,
 * reading the input returns an empty string, and populatePlaceholder returns the popup itself, so
 * chained calls keep working.
 */
using System;
using UnityEngine;
using Dorlenia.UI;

namespace Dalvatro
{
    public class EditImagePopup : PopupInstance
    {
        protected override void SetText(String message)
        {
        }
        public override string getInputFieldValue()
        {
            // Callers reading input get an empty string rather than null.
            return "";
        }
        public override PopupInstance populatePlaceholder(string placeholder)
        {
            return this;
        }
        public override void RemoveInputValueChangedAction(UnityEngine.Events.UnityAction<string> action)
        {
        }
        public override void SetInputFieldValue(string value)
        {
        }
        public override void SetInputValueChangedAction(UnityEngine.Events.UnityAction<string> action)
        {
        }
        protected override void SetInputFieldVisible(bool visible)
        {
        }
        protected override void SetTextAlignment(TextAnchor align)
        {
        }
    }
}
