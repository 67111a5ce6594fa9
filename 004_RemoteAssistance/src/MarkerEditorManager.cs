using UnityEngine;

namespace RemoteAssistance {

    /// <summary>
    /// The editing handles of one marker: its modifiers act on this marker.
    /// </summary>
    public class MarkerEditorManager : MonoBehaviour {

        public Marker marker;
    }

    public class LabelEditorManager : MarkerEditorManager {
    }

    /// <summary>
    /// A handle that changes the marker of its editor; markerRect is the marker's transform.
    /// </summary>
    public class MarkerEditorModifier : MonoBehaviour {

        public RectTransform markerRect;
        public MarkerEditorManager markerEditorManager;
    }

    /// <summary>
    /// The image being marked: a marker type chosen in the list is placed on it.
    /// </summary>
    public class ImageEditorManager : MonoBehaviour {

        public RectTransform image;

        public void SelectMarkerType(GameObject markerPrefab) {

            var marker = Instantiate(markerPrefab, image).GetComponent<Marker>();
            marker.Init();
        }
    }
}
