/*
 * Rebuilds read-only markers over an image from a JSON description. ReceiveData destroys the
 * previous markers, stores the new data and restarts a coroutine. The coroutine waits until
 * imageHolder is active, measures the holder's rect and calls CreateMarkers. CreateMarkers loads a
 * prefab for each entry, then places, rotates and sizes it against that measured size and applies
 * the label or sticker colors. Only the latest ReceiveData call produces markers, because any wait
 * still running is stopped first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace RemoteAssistance {

    public class MarkerViewer : MonoBehaviour {

        /// <summary>
        /// One marker entry as JsonUtility reads it. Every value is text, and vectors are written
        /// like "(x, y)" so that ParseVector2 can read them.
        /// </summary>
        [Serializable]
        public class SerializableMarker {
            /// <summary>
            /// Chooses the extra styling in CreateMarkers: "Label" or "Sticker". Any other value
            /// gets none.
            /// </summary>
            public string type;

            // Properties used on all markers
            public string name;
            public string normalizedPosition;
            public string rotation;
            public string size;

            // Sticker/label properties
            public string text;
            public string textColor;
            public string backgroundColor;
            public string imageColor;
        }

        [Serializable]
        public class SerializableMarkerList {
            public SerializableMarker[] markers;
        }

        private List<GameObject> markerInstances = new List<GameObject>();
        public GameObject imageHolder;

        RawImage myImage;
        Vector2 imageSize; // Actual image size inside the rawimage.
        string extension;
        string file;
        /// <summary>
        /// Raw JSON is kept here until WaitForImage hands it on to CreateMarkers.
        /// </summary>
        string markers;

        public Coroutine cWaitForImage;
        public SerializableMarkerList markerList;

        // Start is called before the first frame update
        private void Start() {
        }

        private void OnDestroy() {

            if (cWaitForImage != null) {
                StopCoroutine(cWaitForImage);
            }
        }

        public void ReceiveData(string extension, string file, string markerJson) {
            DestroyMarkers();

            this.extension = extension;
            this.file = file;
            this.markers = markerJson;

            // Unity's overloaded null check is true for a destroyed object, so a viewer that has
            // been destroyed starts no coroutine.
            if (this != null) {
                if (cWaitForImage != null) {
                    StopCoroutine(cWaitForImage);
                }
                cWaitForImage = StartCoroutine(WaitForImage());
            }
        }

        public IEnumerator WaitForImage() {

            // The do-while always waits at least one frame, even when the holder is already
            // active, and then checks once per frame.
            do {
                yield return null;
            } while (imageHolder.activeSelf == false);

            // This rect size is passed to each marker's SetPosition and SetSize.
            imageSize = CalculateActualImageSize(imageHolder.GetComponent<RawImage>());
            CreateMarkers();
        }

        /// <summary>
        /// Destroy takes effect later in the frame, but the list is cleared at once so that the
        /// next batch starts from an empty list.
        /// </summary>
        public void DestroyMarkers() {

            foreach (var instance in markerInstances) {
                Destroy(instance);
            }

            markerInstances.Clear();
        }

        public void CreateMarkers() {

            // Convert json info to markers
            markerList = JsonUtility.FromJson<SerializableMarkerList>(markers);

            // Create all markers from marker info
            foreach (var markerInfo in markerList.markers) {

                // The entry's name is used as a prefab path under Markers in Resources. A name
                // with no prefab gives null from Resources.Load, and Instantiate then throws.
                Debug.Log("Markers/" + markerInfo.name);

                var markerInstance = Instantiate(Resources.Load<GameObject>("Markers/" + markerInfo.name), imageHolder.transform);
                // Sibling index 0 draws the marker before the holder's other children, so it
                // appears behind them.
                markerInstance.transform.SetSiblingIndex(0);
                markerInstances.Add(markerInstance);

                var marker = markerInstance.GetComponent<Marker>();

                // An entry with no position or size gets a NaN vector from ParseVector2.
                marker.SetPosition(ParseVector2(markerInfo.normalizedPosition), imageSize);
                marker.SetRotation(ParseFloat(markerInfo.rotation));
                marker.SetSize(ParseVector2(markerInfo.size), imageSize);
                marker.editable = false;


                // The casts expect the prefab's Marker component to be a Label or a Sticker,
                // matching the type text.
                switch (markerInfo.type) {
                    case "Label":
                        ColorUtility.TryParseHtmlString(markerInfo.textColor, out Color textColor);
                        ((Label)marker).SetTextColor(textColor);
                        ColorUtility.TryParseHtmlString(markerInfo.backgroundColor, out Color backgroundColor);
                        ((Label)marker).SetBackgroundColor(backgroundColor);

                        ((Label)marker).SetText(markerInfo.text);
                        break;
                    case "Sticker":
                        ColorUtility.TryParseHtmlString(markerInfo.imageColor, out Color color);
                        ((Sticker)marker).SetColor(color);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads text such as "(0.5, 0.25)". The parentheses become spaces and the text is split on
        /// the comma. Each part goes to ParseFloat, which accepts the leftover whitespace. Text
        /// with no comma throws on the second index.
        /// </summary>
        private Vector2 ParseVector2(string boundsS) {

            if (boundsS == null) {
                return new Vector2(float.NaN, float.NaN);
            }

            var splitBounds = boundsS.Replace("(", " ").Replace(")", " ").Split(new char[] { ',' });
            return new Vector2(ParseFloat(splitBounds[0]), ParseFloat(splitBounds[1]));
        }

        private float ParseFloat(string value) {
            // The clone is writable, so changing it leaves the culture itself untouched. With the
            // currency style included in NumberStyles.Any, a dot is read as the decimal point even
            // in a culture that uses a comma.
            CultureInfo cultureInfo = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            cultureInfo.NumberFormat.CurrencyDecimalSeparator = ".";
            return float.Parse(value, NumberStyles.Any, cultureInfo);
        }

        /// <summary>
        /// Uses only the RectTransform's rect, e.g. an 800 by 600 rect gives (800, 600) whatever
        /// the texture's own aspect.
        /// </summary>
        public Vector2 CalculateActualImageSize(RawImage myImage) {

            RectTransform rectTransform = myImage.GetComponent<RectTransform>();

            float width = rectTransform.rect.width;
            float height = rectTransform.rect.height;

            return new Vector2(width, height);
        }
    }
}
