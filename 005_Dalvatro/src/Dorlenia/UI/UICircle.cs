using Dorlenia.UI;
using UnityEngine;

namespace Dorlenia.UI
{
    /// <summary>
    /// Represents a circle (or arc) and provides methods to request an update of its geometry
    /// </summary>
    [AddComponentMenu("Dorlenia/UI/Drawing/UI Circle")]
    [RequireComponent(typeof(CanvasRenderer))]
    public class UICircle : UIDrawBase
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
        private float m_smoothGranularity = 50f;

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
        private Vector2 m_center = uv00;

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
            // Values are clamped to the same 3..360 range used when the mesh is built.
            set { m_smoothPoints = Mathf.Clamp(value, 3, 360); SetVerticesDirty(); }
        }

        /// <summary>
        /// Points granularity (maximum distance between consecutive outline points)
        /// </summary>
        public float smoothGranularity
        {
            get { return m_smoothGranularity; }
            // The lower bound keeps the granularity point count from dividing by zero.
            set { m_smoothGranularity = Mathf.Max(value, 0.01f); SetVerticesDirty(); }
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
        /// Points of the polygon
        /// </summary>
        private System.Collections.Generic.List<Vector2> points = new System.Collections.Generic.List<Vector2>();


        /// <summary>
        /// UV tiling is set from the rect size at start.
        /// </summary>
        protected override void Start()
        {
            // Set UV tiling based on rect size
            SetUVTilingForRenderSize(rectTransform.rect.width, rectTransform.rect.height);
        }


        #region Private Methods

        protected override void AdjustGeometryForNewPivot(Vector2 offset)
        {
            // The pivot offset moves the center so the shape stays in place on screen when the
            // pivot changes.
            m_center += offset;
        }

        #endregion


        protected override void PopulateMeshArraysForBuild()
        {
            points.Clear();

            // A zero-length arc clears the points and adds no geometry.
            if (Mathf.Approximately(arcLength, 0f))
                return;

            // Circle
            if (Mathf.Approximately(arcLength, 360))
            {
                // Smooth the outline
                int smooth = (smoothingMode == SmoothingMode.SmoothGranularity) ?
                                Mathf.CeilToInt(m_radius * 2 * Mathf.PI / smoothGranularity) :   // Based on granularity
                                smoothPoints;   // Points count

                // Fewer than three points cannot form a closed shape, and the count is capped at
                // 360 whatever the mode. Example: radius 100 and granularity 50 give ceil(628.3 /
                // 50) = 13 points.
                smooth = Mathf.Clamp(smooth, 3, 360);

                points.Capacity = smooth;

                // Generate points
                for (int i = 0; i < smooth; i++)
                {
                    // Angles step evenly from 0 to just short of 2π; the first point is not
                    // repeated at the end because the polygon closes itself.
                    float angle = (2 * Mathf.PI) * i / smooth;
                    points.Add(center + new Vector2(m_radius * Mathf.Cos(angle), m_radius * Mathf.Sin(angle)));
                }
            }
            else
            {
                float endAngle = arcLength * Mathf.Deg2Rad;

                // Smooth the outline
                int smooth = (smoothingMode == SmoothingMode.SmoothGranularity) ?
                                Mathf.CeilToInt(m_radius * endAngle / smoothGranularity) :   // Based on granularity
                                Mathf.CeilToInt(smoothPoints * arcLength / 360.0f);   // Points count

                // An arc needs at least two rim segments. Example: 90 degrees of a 50-point circle
                // gives ceil(50 * 90 / 360) = 13 segments.
                smooth = Mathf.Clamp(smooth, 2, 360);

                points.Capacity = smooth + 1;
                // The center comes first so the arc closes into a pie-shaped wedge instead of a
                // chord-cut segment.
                points.Add(center);

                float beginAngle = this.beginAngle * Mathf.Deg2Rad;
                float totalEndAngle = (this.beginAngle + this.arcLength) * Mathf.Deg2Rad;
                float angleIncrement = endAngle / smooth;
                float currentAngle = beginAngle;

                // The loop ends by angle, with a count cap of twice the segments as a bound
                // against float drift. Accumulating the increment can add one extra point very
                // close to the end angle.
                for (int i = 0; currentAngle < totalEndAngle && i < 2 * smooth; i++)
                {

                    points.Add(center + new Vector2(m_radius * Mathf.Cos(currentAngle), m_radius * Mathf.Sin(currentAngle)));

                    currentAngle += angleIncrement;
                }

                // The exact end point is added separately so the rim always reaches the end angle,
                // whatever error the accumulated increments carry.
                points.Add(center + new Vector2(m_radius * Mathf.Cos(totalEndAngle), m_radius * Mathf.Sin(totalEndAngle)));
            }

            // Draw the polygon using the generated points
            AddConvexPolygon(points, false, true);
        }
    }
}
