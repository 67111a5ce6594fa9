using System;
using System.Globalization;
using UnityEngine;

namespace RemoteAssistance {

    /// <summary>
    /// What every marker sends, in the form MarkerViewer reads back: all values are strings.
    /// </summary>
    [Serializable]
    public class MarkerData {

        public string type;
        /// <summary>
        /// Name of the marker's prefab in Resources/Markers.
        /// </summary>
        public string name;
        public string normalizedPosition;
        public string rotation;
        public string size;

        /// <summary>
        /// Returns the members with no braces, each followed by a comma; the marker's own data follows and
        /// DataToJSON wraps both.
        /// </summary>
        public string MarkerDataToJSON() {

            string json = JsonUtility.ToJson(this);

            return json.Substring(1, json.Length - 2) + ",\n";
        }
    }

    [Serializable]
    public class MarkerModifiers {

        public bool rotate;
        public bool scaleHeight;
        public bool scaleWidth;
        public bool scalePreservingRatio;
    }

    /// <summary>
    /// A marker on an image. Position and size are kept relative to the image, its parent, so the receiver
    /// draws them on an image of another size.
    /// </summary>
    public abstract class Marker : MonoBehaviour {

        public MarkerData markerData = new MarkerData();
        /// <summary>
        /// False for the markers MarkerViewer builds: they are shown only.
        /// </summary>
        public bool editable = true;

        Vector2 normalizedPosition;
        Vector2 normalizedSize;
        float rotation;
        Vector2 imageSize;

        RectTransform Rect => (RectTransform)transform;

        public abstract string DataToJSON();
        public abstract void Draw();
        public abstract void Init();

        /// <summary>
        /// Takes the place, size and rotation the marker has on its image.
        /// </summary>
        protected void InitMarker() {

            imageSize = ((RectTransform)transform.parent).rect.size;
            normalizedPosition = Rect.anchoredPosition / imageSize;
            normalizedSize = Rect.sizeDelta / imageSize;
            rotation = Rect.localEulerAngles.z;
            DrawMarker();
        }

        protected void DrawMarker() {

            Rect.anchoredPosition = Vector2.Scale(normalizedPosition, imageSize);
            Rect.sizeDelta = Vector2.Scale(normalizedSize, imageSize);
            Rect.localEulerAngles = new Vector3(0, 0, rotation);

            markerData.normalizedPosition = ToString(normalizedPosition);
            markerData.size = ToString(normalizedSize);
            markerData.rotation = rotation.ToString(CultureInfo.InvariantCulture);
        }

        public void SetPosition(Vector2 normalizedPosition, Vector2 imageSize) {

            this.normalizedPosition = normalizedPosition;
            this.imageSize = imageSize;
            Draw();
        }

        public void SetRotation(float rotation) {

            this.rotation = rotation;
            Draw();
        }

        public void SetSize(Vector2 normalizedSize, Vector2 imageSize) {

            this.normalizedSize = normalizedSize;
            this.imageSize = imageSize;
            Draw();
        }

        /// <summary>
        /// Grows the marker by a size in pixels of the image.
        /// </summary>
        public void EditSize(Vector2 delta) {

            normalizedSize += delta / imageSize;
            Draw();
        }

        static string ToString(Vector2 value) {

            return $"({value.x.ToString(CultureInfo.InvariantCulture)}, {value.y.ToString(CultureInfo.InvariantCulture)})";
        }
    }
}
