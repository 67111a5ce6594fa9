using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI
{
    /// <summary>
    /// Base of the drawn UI shapes. A subclass fills the vertex and index buffers in
    /// PopulateMeshArraysForBuild, with points relative to the pivot; the buffers are rebuilt
    /// once per frame after SetVerticesDirty, or at once by ForceRedraw(true).
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class UIDrawBase : MaskableGraphic
    {
        protected static readonly Vector2 uv00 = Vector2.zero;
        protected static readonly Vector2 uv11 = Vector2.one;

        /// <summary>
        /// UVs keep the texture's aspect instead of stretching it over the shape
        /// </summary>
        public bool preserveAspect;

        /// <summary>
        /// If enabled the texture repeats every targetUvSize units
        /// </summary>
        public bool targetUvSizeEnabled;
        public Vector2 targetUvSize = new Vector2(100, 100);

        public List<UIVertex> vertices = new List<UIVertex>();
        public List<int> indices = new List<int>();

        private Vector2 uvTiling = uv11;
        private Vector2? builtPivotPosition;
        private bool verticesDirty = true;

        /// <summary>
        /// Position of the pivot in the rect, from its lower left corner
        /// </summary>
        protected Vector2 pivotPosition
        {
            get { return Vector2.Scale(rectTransform.rect.size, rectTransform.pivot); }
        }

        protected float textureAspect
        {
            get { return mainTexture != null && mainTexture.height > 0 ? (float)mainTexture.width / mainTexture.height : 1f; }
        }

        protected virtual void Start()
        {
        }

        public override void SetVerticesDirty()
        {
            base.SetVerticesDirty();
            verticesDirty = true;
        }

        public virtual void ForceRedraw(bool immediate = false)
        {
            if (immediate)
                Rebuild();
            else
                SetVerticesDirty();
        }

        void LateUpdate()
        {
            if (verticesDirty)
                Rebuild();
        }

        private void Rebuild()
        {
            verticesDirty = false;
            Vector2 pivot = pivotPosition;
            // A moved pivot moves the geometry back, so the shape stays where it was on screen.
            if (builtPivotPosition.HasValue && builtPivotPosition.Value != pivot)
                AdjustGeometryForNewPivot(builtPivotPosition.Value - pivot);
            builtPivotPosition = pivot;
            vertices.Clear();
            indices.Clear();
            PopulateMeshArraysForBuild();
        }

        protected abstract void AdjustGeometryForNewPivot(Vector2 offset);

        protected abstract void PopulateMeshArraysForBuild();

        /// <summary>
        /// UVs of the whole shape run to (width, height) / targetUvSize when enabled, else to 1.
        /// </summary>
        protected void SetUVTilingForRenderSize(float width, float height)
        {
            uvTiling = targetUvSizeEnabled ? new Vector2(width / targetUvSize.x, height / targetUvSize.y) : uv11;
        }

        protected UIVertex PrepareVertex(Vector2 position, Vector2 uv)
        {
            UIVertex vertex = new UIVertex();
            vertex.position = position;
            vertex.color = color;
            vertex.uv0 = uv;
            return vertex;
        }

        /// <summary>
        /// Returns the index of the first added vertex.
        /// </summary>
        protected int AddToVertexBuffer(UIVertex[] newVertices)
        {
            int first = vertices.Count;
            vertices.AddRange(newVertices);
            return first;
        }

        protected void AddToIndexBuffer(int[] newIndices)
        {
            indices.AddRange(newIndices);
        }

        /// <summary>
        /// Triangle fan from the first point. UVs span the polygon's bounds, or the rect.
        /// </summary>
        protected void AddConvexPolygon(List<Vector2> points, bool reverseWinding, bool uvFromBounds)
        {
            if (points.Count < 3)
                return;
            Vector2 min = points[0], max = points[0];
            if (uvFromBounds)
            {
                foreach (Vector2 p in points)
                {
                    min = Vector2.Min(min, p);
                    max = Vector2.Max(max, p);
                }
            }
            else
            {
                min = -pivotPosition;
                max = min + rectTransform.rect.size;
            }
            Vector2 size = Vector2.Max(max - min, new Vector2(0.0001f, 0.0001f));

            UIVertex[] polygon = new UIVertex[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 uv = Vector2.Scale(new Vector2((points[i].x - min.x) / size.x, (points[i].y - min.y) / size.y), uvTiling);
                polygon[i] = PrepareVertex(points[i], uv);
            }
            int first = AddToVertexBuffer(polygon);

            int[] fan = new int[(points.Count - 2) * 3];
            for (int i = 0; i < points.Count - 2; i++)
            {
                fan[i * 3] = first;
                fan[i * 3 + 1] = first + (reverseWinding ? i + 2 : i + 1);
                fan[i * 3 + 2] = first + (reverseWinding ? i + 1 : i + 2);
            }
            AddToIndexBuffer(fan);
        }
    }
}
