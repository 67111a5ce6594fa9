using Dorlenia.UI;
using UnityEngine;

namespace Dorlenia.UI
{
    /// <summary>
    /// Represents a circle (or arc) outline and provides methods to request an update of its geometry
    /// </summary>
    [AddComponentMenu("Dorlenia/UI/Drawing/UI Circle Outline")]
    [RequireComponent(typeof(CanvasRenderer))]
    public class UICircleOutline : UIMultiLineBase
    {
        /// <summary>
        /// Smoothing mode for (arc of) circumference
        /// </summary>
        public enum SmoothingMode
        {
            CountPoints,
            SmoothGranularity,
        }


        /// <summary>
        /// Smoothing mode for (arc of) circumference
        /// </summary>
        [Tooltip("Smoothing mode for (arc of) circumference")]
        [Space]
        [SerializeField]
        private SmoothingMode m_smoothingMode = SmoothingMode.SmoothGranularity;


        /// <summary>
        /// Number of points used to draw the (arc of) circumference
        /// </summary>
        [ConditionalHide("m_smoothingMode", 0)]
        [Tooltip("Number of points used to draw the (arc of) circumference")]
        [SerializeField]
        private int m_smoothPoints = 50;

        /// <summary>
        /// Points granularity (maximum distance between consecutive outline points)
        /// </summary>
        [ConditionalHide("m_smoothingMode", 1)]
        [Tooltip("Points granularity (maximum distance between consecutive outline points)")]
        [SerializeField]
        private float m_circleSmoothGranularity = 50f;

        /// <summary>
        /// Radius of the circle
        /// </summary>
        [Space]
        [SerializeField]
        private float m_radius = 100f;

        /// <summary>
        /// Center of the circle
        /// </summary>
        [SerializeField]
        private Vector2 m_center = Vector2.zero;

        /// <summary>
        /// Begin angle of the arc
        /// </summary>
        [SerializeField]
        [Range(0, 360)]
        private float m_beginAngle = 0;

        /// <summary>
        /// Length of the angle of the arc
        /// </summary>
        [SerializeField]
        [Range(0, 360)]
        private float m_arcLength = 360f;

        /// <summary>
        /// Whether to show radius lines from center to begin and end of arc
        /// </summary>
        [SerializeField]
        [ConditionalHide("m_arcLength", 360f, true, true)]
        private bool m_showRadius = false;

        /// <summary>
        /// Smoothing mode for (arc of) circumference
        /// </summary>
        public SmoothingMode smoothingMode
        {
            get { return m_smoothingMode; }
            set { m_smoothingMode = value; SetVerticesDirty(); }
        }

        /// <summary>
        /// Number of points used to draw the (arc of) circumference
        /// </summary>
        public int smoothPoints
        {
            get { return m_smoothPoints; }
            // The range matches the clamp used when the mesh is built.
            set { m_smoothPoints = Mathf.Clamp(value, 3, 360); SetVerticesDirty(); }
        }

        /// <summary>
        /// Points granularity (maximum distance between consecutive outline points) of circumference
        /// </summary>
        private float circleSmoothGranularity
        {
            get { return m_circleSmoothGranularity; }
            // The lower bound keeps the division in the granularity point count nonzero.
            set { m_circleSmoothGranularity = Mathf.Max(value, 0.01f); SetVerticesDirty(); }
        }

        /// <summary>
        /// Radius of the circle
        /// </summary>
        public float radius
        {
            get { return m_radius; }
            set { m_radius = Mathf.Max(value, 0.1f); SetVerticesDirty(); }
        }

        /// <summary>
        /// Center of the circle
        /// </summary>
        public Vector2 center
        {
            get { return m_center; }
            set { m_center = value; SetVerticesDirty(); }
        }

        /// <summary>
        /// Begin angle of the arc
        /// </summary>
        public float beginAngle
        {
            get { return m_beginAngle; }
            set { m_beginAngle = value; SetVerticesDirty(); }
        }

        /// <summary>
        /// Length of the angle of the arc
        /// </summary>
        public float arcLength
        {
            get { return m_arcLength; }
            set { m_arcLength = value; SetVerticesDirty(); }
        }

        /// <summary>
        /// Whether to show radius lines from center to begin and end of arc
        /// </summary>
        public bool showRadius
        {
            get { return m_showRadius; }
            set { m_showRadius = value; SetVerticesDirty(); }
        }


        /// <summary>
        /// Outline points
        /// </summary>
        private System.Collections.Generic.List<Vector2> points = new System.Collections.Generic.List<Vector2>();


        #region Private Methods

        protected override void AdjustGeometryForNewPivot(Vector2 offset)
        {
            // The center moves with the pivot offset so the outline stays put on screen.
            m_center += offset;
        }

        #endregion



        protected override void PopulateMeshArraysForBuild()
        {
            points.Clear();

            // A zero-length arc produces no lines at all.
            if (Mathf.Approximately(arcLength, 0f))
                return;

            // Circle
            if (Mathf.Approximately(arcLength, 360))
            {
                int smooth;

                // Smooth the outline
                smooth = (smoothingMode == SmoothingMode.SmoothGranularity) ?
                                Mathf.CeilToInt(m_radius * 2 * Mathf.PI / circleSmoothGranularity) :   // Based on granularity
                                smoothPoints;   // Points count

                // A closed outline needs at least three points; 360 caps the count in both modes.
                // Example: radius 100, granularity 50 gives 13 points.
                smooth = Mathf.Clamp(smooth, 3, 360);

                points.Capacity = smooth;

                // Generate points
                for (int i = 0; i < smooth; i++)
                {
                    float angle = (2 * Mathf.PI) * i / smooth;
                    points.Add(center + new Vector2(m_radius * Mathf.Cos(angle), m_radius * Mathf.Sin(angle)));
                }

                // Closing joins the last point back to the first; that is why the loop stops one
                // step short of 2π.
                AddPolyLine(points, width, smoothLineCorners, closed: true);

            }
            // Arc
            else
            {
                float endAngle = arcLength * Mathf.Deg2Rad;

                // Smooth the outline
                int smooth = (smoothingMode == SmoothingMode.SmoothGranularity) ?
                                Mathf.CeilToInt(m_radius * endAngle / circleSmoothGranularity) :   // Based on granularity
                                Mathf.CeilToInt(smoothPoints * arcLength / 360.0f);   // Points count

                // At least two segments, so a short arc still has a start, a middle and an end.
                smooth = Mathf.Clamp(smooth, 2, 360);

                points.Capacity = smooth + 1;
                // With radius lines on, the outline starts at the center, goes around the rim, and
                // closes back to the center, drawing both radius lines.
                if (showRadius)
                    points.Add(center);

                float beginAngle = this.beginAngle * Mathf.Deg2Rad;
                float totalEndAngle = (this.beginAngle + this.arcLength) * Mathf.Deg2Rad;
                float angleIncrement = endAngle / smooth;

                // Generate points
                float currentAngle = beginAngle;

                // The loop stops by angle and is capped at twice the segments against float drift;
                // the exact end point is appended afterwards.
                for (int i = 0; currentAngle < totalEndAngle && i < 2 * smooth; i++)
                {

                    points.Add(center + new Vector2(m_radius * Mathf.Cos(currentAngle), m_radius * Mathf.Sin(currentAngle)));

                    currentAngle += angleIncrement;
                }

                points.Add(center + new Vector2(m_radius * Mathf.Cos(totalEndAngle), m_radius * Mathf.Sin(totalEndAngle)));

                // Without radius lines the arc stays an open polyline; closing it would draw a
                // chord across the ends.
                AddPolyLine(points, width, smoothLineCorners, closed: showRadius);
            }
        }
    }
}
