/*
 * Converts a UI element's area into Camera.main's viewport space, and projects world points into
 * canvas coordinates.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI {
    public class UiConversionUtility {

        static public Rect RectTransformToView(RectTransform rt) {
            // The four world corners are passed to ScreenToViewportPoint, which treats them as
            // screen pixels, as they are on a screen-space overlay canvas.
            Vector3[] objectCorners = new Vector3[4];
            rt.GetWorldCorners(objectCorners);
            
            // The rect starts with zero size at the first corner and is widened by each other
            // corner, ending as the bounding box of all four.
            var tMin = new Rect(Camera.main.ScreenToViewportPoint(objectCorners[0]), Vector2.zero);
            for (int i = 1; i < objectCorners.Length; i++)
            {
                var t = Camera.main.ScreenToViewportPoint(objectCorners[i]);
                if (t.x < tMin.xMin)
                    tMin.xMin = t.x;
                if (t.y < tMin.yMin)
                    tMin.yMin = t.y;
                if (t.x > tMin.xMax)
                    tMin.xMax = t.x;
                if (t.y > tMin.yMax)
                    tMin.yMax = t.y;
            }
            return tMin;
        }

        static public Vector3 WorldTo2d(RectTransform canvasRectTransform, Vector3 pos3d, Vector2 offset2d = default(Vector2)) {
            Vector2 ReferenceResolution = canvasRectTransform.sizeDelta;
            Vector3 PosOverlayCanvas = Camera.main.WorldToViewportPoint(pos3d);
            // A negative z means the point is behind the camera; the result is then minus the
            // canvas size, which lies off the canvas.
            if(PosOverlayCanvas.z<0) {
                return -ReferenceResolution;
            }else{
                // Viewport coordinates from 0 to 1 are scaled by the canvas size: viewport (0.5,
                // 0.25) on an 800x600 canvas with no offset gives (400, 150), and z stays the
                // distance from the camera.
                Vector3 NewPos = new Vector3(PosOverlayCanvas.x*ReferenceResolution.x + offset2d.x,PosOverlayCanvas.y*ReferenceResolution.y + offset2d.y, PosOverlayCanvas.z);
                return NewPos;
            }
        }

        static public Vector3 WorldTo2d(CanvasScaler canvasScaler, Vector3 pos3d, Vector2 offset2d = default(Vector2)) {
            // Uses the RectTransform on the scaler's object.
            return WorldTo2d(canvasScaler.GetComponent<RectTransform>(), pos3d, offset2d);
        }
    }
}
