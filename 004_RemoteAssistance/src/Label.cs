using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RemoteAssistance {

    [Serializable]
    public class LabelData {

        public string text;
        public string textColor;
        public string backgroundColor;

        /// <summary>
        /// Returns the members with no braces; Label.DataToJSON wraps them.
        /// </summary>
        public string DataToJSON() {

            string json = JsonUtility.ToJson(this);

            // Strips the outer braces so these members can join the marker's in one object, e.g.
            // {"text":"a"} becomes "text":"a" and a newline.
            return json.Substring(1, json.Length - 2) + "\n";
        }
    }

    /// <summary>
    /// A marker with a text, edited in place, on a coloured background.
    /// </summary>
    public class Label : Marker {

        public LabelData data;
        public TMP_InputField labelText;
        public Image background;

        public override string DataToJSON() {

            data.text = labelText.text;
            // Copies the typed text into data before writing it.
            return $"{{\n{markerData.MarkerDataToJSON() + data.DataToJSON()}}}";
        }

        public override void Draw() {

            DrawMarker();

            labelText.text = data.text;
            ColorUtility.TryParseHtmlString(data.textColor, out Color textColor);
            labelText.textComponent.color = textColor;
            ColorUtility.TryParseHtmlString(data.backgroundColor, out Color backgroundColor);
            background.color = backgroundColor;
        }

        public void SetText(string text) {

            data.text = text;
            labelText.text = text;
        }

        public void SetTextColor(Color color) {

            // Stored as "#RRGGBBAA", which Draw parses back with the alpha kept.
            data.textColor = "#" + ColorUtility.ToHtmlStringRGBA(color);
            labelText.textComponent.color = color;
        }

        public void SetBackgroundColor(Color color) {

            data.backgroundColor = "#" + ColorUtility.ToHtmlStringRGBA(color);
            background.color = color;
        }

        /// <summary>
        /// Takes the text and colours the label shows.
        /// </summary>
        public override void Init() {
            InitMarker();

            markerData.type = "Label";

            // Reads the look the UI already has into data, so data matches it until changed.
            SetText(labelText.text);
            SetTextColor(labelText.textComponent.color);
            SetBackgroundColor(background.color);
        }
    }
}
