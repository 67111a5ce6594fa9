using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia.UI
{
    /// <summary>
    /// A filled rectangle over the whole rect, each corner rounded or square.
    /// </summary>
    [AddComponentMenu("Dorlenia/UI/Drawing/UI Round Rectangle")]
    [RequireComponent(typeof(CanvasRenderer))]
    public class UIRoundRectangle : UIDrawBase
    {
        [SerializeField] private float m_radius = 10f;
        [SerializeField] private int m_cornerPoints = 8;
        [SerializeField] private bool m_roundULCorner = true;
        [SerializeField] private bool m_roundURCorner = true;
        [SerializeField] private bool m_roundDLCorner = true;
        [SerializeField] private bool m_roundDRCorner = true;

        public bool roundDLCorner
        {
            get { return m_roundDLCorner; }
            // Marks the mesh for a rebuild so the change shows.
            set { m_roundDLCorner = value; SetVerticesDirty(); }
        }

        public bool roundDRCorner
        {
            get { return m_roundDRCorner; }
            set { m_roundDRCorner = value; SetVerticesDirty(); }
        }

        protected override void AdjustGeometryForNewPivot(Vector2 offset)
        {
            // The shape always fits the rect.
        }

        protected override void PopulateMeshArraysForBuild()
        {
            Rect rect = rectTransform.rect;
            Vector2 min = -pivotPosition;
            Vector2 max = min + rect.size;
            // Capped at half the shorter side so opposite arcs can't cross: a 100×30 rect with
            // radius 20 uses 15.
            float radius = Mathf.Min(m_radius, rect.width * 0.5f, rect.height * 0.5f);

            // Counter-clockwise from the lower left corner; each corner is an arc around a centre
            // one radius inside the rect, or the corner point itself.
            List<Vector2> points = new List<Vector2>();
            AddCorner(points, m_roundDLCorner, new Vector2(min.x, min.y), new Vector2(min.x + radius, min.y + radius), 180f, radius);
            AddCorner(points, m_roundDRCorner, new Vector2(max.x, min.y), new Vector2(max.x - radius, min.y + radius), 270f, radius);
            AddCorner(points, m_roundURCorner, new Vector2(max.x, max.y), new Vector2(max.x - radius, max.y - radius), 0f, radius);
            AddCorner(points, m_roundULCorner, new Vector2(min.x, max.y), new Vector2(min.x + radius, max.y - radius), 90f, radius);
            // Quarter arcs in counter-clockwise order keep the outline convex.
            AddConvexPolygon(points, false, false);
        }

        private void AddCorner(List<Vector2> points, bool round, Vector2 corner, Vector2 center, float beginAngle, float radius)
        {
            // A square corner, or a zero radius from an empty rect, adds just the corner point.
            if (!round || radius <= 0f)
            {
                points.Add(corner);
                return;
            }
            // At least one step, so a count of 0 can't divide by zero below.
            int count = Mathf.Max(m_cornerPoints, 1);
            // The <= gives count + 1 points, both ends of the arc: 8 gives 9 points, from
            // beginAngle to beginAngle + 90°.
            for (int i = 0; i <= count; i++)
            {
                // For example, the lower left arc runs from 180° to 270°, ending where the lower
                // right arc begins.
                float angle = (beginAngle + 90f * i / count) * Mathf.Deg2Rad;
                points.Add(center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius);
            }
        }
    }
}
