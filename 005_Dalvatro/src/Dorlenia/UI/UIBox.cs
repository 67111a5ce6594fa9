using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


namespace Dorlenia.UI {
    /// <summary>
    /// Create a square/rectangle using line drawing method.
    /// Trying to offer nice style and customization variables
    /// </summary>
    [AddComponentMenu("Dorlenia/UI/Drawing/UI Box")]
    [RequireComponent(typeof(CanvasRenderer))]
    public class UIBox : UIMultiLineBase {
        /// <summary>
        /// If true, create a box that fits the rect transform
        /// If false, the hidden variables below define position for the box
        /// </summary>
        [SerializeField] bool m_fullRect = true;
        public bool fullRect {
            get {
                return m_fullRect;
            }
            set {
                m_fullRect = value;
                SetVerticesDirty();
            }
        }

        [ConditionalHide("m_fullRect", hideIfTrueFalse:true, hideInInspector:true), SerializeField] Vector2 m_beginPoint = Vector2.zero;
        public Vector2 beginPoint {
            get {
                return m_beginPoint;
            }
            set {
                // Setting either point switches the box to explicit coordinates.
                m_fullRect = false;
                m_beginPoint = value;
                SetVerticesDirty();
            }
        }

        [ConditionalHide("m_fullRect", hideIfTrueFalse:true, hideInInspector:true), SerializeField] Vector2 m_endPoint = new Vector2(100,100);
        public Vector2 endPoint {
            get {
                return m_endPoint;
            }
            set {
                m_fullRect = false;
                m_endPoint = value;
                SetVerticesDirty();
            }
        }


        /// <summary>
        /// Adjusting to a new pivot is not supported for UIBox, by design
        /// </summary>
        protected override void AdjustGeometryForNewPivot(Vector2 offset) {
            Debug.LogWarning("FitRectTransform not supported for UIBox (by design)");
        }

        /// <summary>
        /// Four corners, in order, drawn as a polygon; fullRect corners are moved by the pivot into
        /// local space. Explicit points are used as given.
        /// </summary>
        protected override void PopulateMeshArraysForBuild() {
            List<Vector2> points = new List<Vector2>(5);

            if (fullRect) {
                // Example: 100x50 with a centred pivot gives corners from (-50,-25) to (50,25).
                points.Add(new Vector2(0, 0) - pivotPosition);
                points.Add(new Vector2(0, rectTransform.rect.height) - pivotPosition);
                points.Add(new Vector2(rectTransform.rect.width, rectTransform.rect.height) - pivotPosition);
                points.Add(new Vector2(rectTransform.rect.width, 0) - pivotPosition);
            } else {
                points.Add(beginPoint);
                points.Add(new Vector2(beginPoint.x, endPoint.y));
                points.Add(endPoint);
                points.Add(new Vector2(endPoint.x, beginPoint.y));
            }

            AddPolyLine(points, width, smoothLineCorners, closed: true);
        }
    }
}
