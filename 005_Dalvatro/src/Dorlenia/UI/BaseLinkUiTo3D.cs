/*
 * Keeps a UI element pinned over a 3D point every frame. Subclasses supply the target check and
 * the world position. LateUpdate adds offset3d, converts the result into canvas coordinates with
 * UiConversionUtility.WorldTo2d, and can rescale the element by distance. Awake sets zero anchors
 * and finds the main canvas, and Start records the authored size that all later scaling
 * multiplies.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI
{
    [RequireComponent( typeof( RectTransform ) )]
    public abstract class BaseLinkUiTo3D : MonoBehaviour
    {
        protected RectTransform xform = null;
        protected CanvasScaler canvasScaler = null;
        protected RectTransform canvasXform = null;

        public Vector3 offset3d = Vector3.zero;
        public Vector2 offset2d = Vector2.zero;
        public bool dynamicSize = false;
        public float referenceDistance = 5f;
        public float minScale = 0.5f;
        public float maxScale = 10f;

        Vector2 origSize;

        protected abstract bool TargetIsValid();
        protected abstract Vector3 GetTargetPos();

        void Awake()
        {
            xform = GetComponent<RectTransform>();
            // Both anchors sit at the canvas's bottom-left corner, so the converted position
            // assigned to anchoredPosition is measured from that origin.
            xform.anchorMin = Vector2.zero;
            xform.anchorMax = Vector2.zero;

            SetCanvas( CanvasManager.FindMainCanvas() );
        }

        private void Start()
        {
            // The size is captured once, before any resizing in LateUpdate, so repeated scaling
            // never compounds.
            origSize = xform.sizeDelta;
        }

        public void SetCanvas( Canvas canvas )
        {
            if (canvas != null)
            {
                canvasScaler = canvas.GetComponent<CanvasScaler>();
                canvasXform = canvas.GetComponent<RectTransform>();
            }
        }

        public virtual void LateUpdate()
        {
            if (!TargetIsValid())
            {
                return;
            }

            Vector3 pos = UiConversionUtility.WorldTo2d( canvasXform, GetTargetPos() + offset3d, offset2d );
            xform.anchoredPosition = pos;

            // The z value returned by WorldTo2d serves as the distance. Resizing only runs when z
            // is positive, which also keeps the division below away from zero.
            if (dynamicSize && pos.z > 0)
            {
                // Example: with referenceDistance 5, a z of 10 gives a scale of 0.5 and a z of 2
                // gives 2.5. Either result is then clamped to the range from minScale to maxScale.
                float scale = referenceDistance / pos.z;

                if (scale < minScale)
                {
                    scale = minScale;
                }
                if (scale > maxScale)
                {
                    scale = maxScale;
                }
                xform.sizeDelta = scale * origSize;
            }
        }
    }
}
