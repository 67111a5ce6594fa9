using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia.UI
{
    /// <summary>
    /// Base of the shapes drawn as lines of a given width.
    /// </summary>
    public abstract class UIMultiLineBase : UIDrawBase
    {
        [SerializeField] private float m_width = 2f;
        public float width
        {
            get { return m_width; }
            set { m_width = Mathf.Max(value, 0f); SetVerticesDirty(); }
        }

        /// <summary>
        /// Fills the gap on the outer side of each corner
        /// </summary>
        [SerializeField] private bool m_smoothLineCorners = true;
        public bool smoothLineCorners
        {
            get { return m_smoothLineCorners; }
            set { m_smoothLineCorners = value; SetVerticesDirty(); }
        }

        /// <summary>
        /// One quad per segment, centred on it; closed also joins the last point to the first.
        /// </summary>
        protected void AddPolyLine(List<Vector2> points, float width, bool smoothCorners, bool closed = false)
        {
            int count = points.Count;
            int segments = closed ? count : count - 1;
            if (segments < 1)
                return;

            UIVertex[] quads = new UIVertex[segments * 4];
            for (int i = 0; i < segments; i++)
            {
                Vector2 a = points[i];
                Vector2 b = points[(i + 1) % count];
                Vector2 d = b - a;
                Vector2 normal = new Vector2(-d.y, d.x).normalized * (width * 0.5f);
                quads[i * 4] = PrepareVertex(a - normal, new Vector2((float)i / segments, 0));
                quads[i * 4 + 1] = PrepareVertex(a + normal, new Vector2((float)i / segments, 1));
                quads[i * 4 + 2] = PrepareVertex(b + normal, new Vector2((float)(i + 1) / segments, 1));
                quads[i * 4 + 3] = PrepareVertex(b - normal, new Vector2((float)(i + 1) / segments, 0));
            }
            int first = AddToVertexBuffer(quads);

            List<int> lineIndices = new List<int>();
            for (int i = 0; i < segments; i++)
            {
                int q = first + i * 4;
                lineIndices.AddRange(new[] { q, q + 1, q + 2, q + 2, q + 3, q });
                if (smoothCorners && (closed || i + 1 < segments))
                {
                    // Both sides of the joint get a triangle from the corner point, so the outer
                    // gap between this quad's end and the next quad's start is filled.
                    int next = first + ((i + 1) % segments) * 4;
                    int corner = AddToVertexBuffer(new[] { PrepareVertex(points[(i + 1) % count], new Vector2(0.5f, 0.5f)) });
                    lineIndices.AddRange(new[] { corner, q + 2, next + 1, corner, next, q + 3 });
                }
            }
            AddToIndexBuffer(lineIndices.ToArray());
        }
    }
}
