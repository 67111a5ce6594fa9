using System.Collections.Generic;
using Dorlenia.UI;
using UnityEngine;

namespace Dorlenia.UI
{
    /// <summary>
    /// Represents a grid that can be deformed by moving its points, and provides methods to request an update of its geometry
    /// </summary>
    [AddComponentMenu("Dorlenia/UI/Drawing/UI Deformable Grid")]
    [RequireComponent(typeof(CanvasRenderer))]
    public class UIDeformableGrid : UIDrawBase
    {
        /// <summary>
        /// Max number of cells per grid row or column
        /// </summary>
        private const int MAX_CELLS = (1 << 7) - 1;



        /// <summary>
        /// Number of cells per grid row
        /// </summary>
        [SerializeField]
        [Range(1, MAX_CELLS)]
        private int m_cellsPerRow = 1;

        /// <summary>
        /// Number of cells per grid column
        /// </summary>
        [SerializeField]
        [Range(1, MAX_CELLS)]
        private int m_cellsPerColumn = 1;

        /// <summary>
        /// Whether to automatically adjust the points to a possible new rect 
        /// </summary>
        public bool autoResizeOnTransformResize = true;


        /// <summary>
        /// Points of the grid, specified row by row
        /// </summary>
        public List<Vector2> points = new List<Vector2>();



        /// <summary>
        /// Number of cells per grid row
        /// </summary>
        public int cellsPerRow
        {
            get { return m_cellsPerRow; }
            set { m_cellsPerRow = Mathf.Clamp(value, 1, MAX_CELLS); SetVerticesDirty(); }
        }

        /// <summary>
        /// Number of cells per grid column
        /// </summary>
        public int cellsPerColumn
        {
            get { return m_cellsPerColumn; }
            set { m_cellsPerColumn = Mathf.Clamp(value, 1, MAX_CELLS); SetVerticesDirty(); }
        }



        /// <summary>
        /// Current number of cells per row
        /// </summary>
        private int curCellsX;

        /// <summary>
        /// Current number of cells per column
        /// </summary>
        private int curCellsY;

        /// <summary>
        /// Previous width, used for auto resize
        /// </summary>
        private float prevWidth;

        /// <summary>
        /// Previous height, used for auto resize
        /// </summary>
        private float prevHeight;


        public override void ForceRedraw(bool immediate = false)
        {
            base.ForceRedraw(immediate);

            // An immediate redraw also makes sure the points list matches the current cell counts.
            if (immediate)
                ResizeArray(m_cellsPerRow, m_cellsPerColumn);
        }


        #region Private Methods

        /// <summary>
        /// Calculate the array size for the specified number of cells
        /// </summary>
        private int CalculateArraySizeForCells(int cellsX, int cellsY)
        {
            // A grid has one more point than cells along each axis. Example: 3 by 2 cells need 4 *
            // 3 = 12 points.
            return (cellsX + 1) * (cellsY + 1);
        }

        /// <summary>
        /// Resize the points array for the current rect
        /// </summary>
        private void ResizeArray(int cellsX, int cellsY)
        {
            // A rect size change only rebuilds the grid when auto resize is on; otherwise moved
            // points survive a resize.
            bool forceResize = autoResizeOnTransformResize &&
                                (!Mathf.Approximately(prevWidth, rectTransform.rect.width) ||
                                !Mathf.Approximately(prevHeight, rectTransform.rect.height));

            // Points are only regenerated when the cell counts or rect size change, so
            // deformations made by moving points are kept between redraws.
            if (cellsX != curCellsX || cellsY != curCellsY || forceResize)
            {
                // Calculate needed array size for specified cellsX and cellsY
                int arraySize = CalculateArraySizeForCells(cellsX, cellsY);

                // Allocate space only if needed!
                if (points.Capacity < arraySize)
                    points.Capacity = arraySize;


                // Any existing points, deformed or not, are discarded and replaced by an even
                // grid.
                points.Clear();

                float cellWidth = (float)rectTransform.rect.width / cellsX;
                float cellHeight = (float)rectTransform.rect.height / cellsY;

                for (int y = 0; y <= cellsY; y++)
                {
                    for (int x = 0; x <= cellsX; x++)
                    {
                        // Points are laid out row by row from the rect's bottom-left corner,
                        // shifted by the pivot position into local pivot-relative space.
                        points.Add(new Vector2(x * cellWidth, y * cellHeight) - pivotPosition);
                    }
                }



                prevWidth = rectTransform.rect.width;
                prevHeight = rectTransform.rect.height;

                curCellsX = cellsX;
                curCellsY = cellsY;
            }
        }

        protected override void AdjustGeometryForNewPivot(Vector2 offset)
        {
            // The points hold user deformations, so they are left untouched when the pivot
            // changes.
            Debug.LogWarning("FitRectTransform not supported for UIDeformableGrid (by design)");
        }

        #endregion



        protected override void PopulateMeshArraysForBuild()
        {
            ResizeArray(m_cellsPerRow, m_cellsPerColumn);


            Vector2 uv_target = uv11;

            if (targetUvSizeEnabled)
            {
                // With a target UV size set, the texture repeats once per targetUvSize units
                // across the rect.
                uv_target.x = rectTransform.rect.width / targetUvSize.x;
                uv_target.y = rectTransform.rect.height / targetUvSize.y;
            }
            else if (preserveAspect)
            {
                // The longer side gets a UV span above 1, then the texture aspect is applied, so
                // the texture keeps its proportions instead of stretching.
                if (rectTransform.rect.height < rectTransform.rect.width)
                    uv_target.x = rectTransform.rect.width / rectTransform.rect.height;
                else
                    uv_target.y = rectTransform.rect.height / rectTransform.rect.width;


                if (textureAspect < 1.0f)
                    uv_target.x /= textureAspect;
                else
                    uv_target.y *= textureAspect;
            }

            float cellUvWidth = uv_target.x / m_cellsPerRow;
            float cellUvHeight = uv_target.y / m_cellsPerColumn;



            var vertices = new UIVertex[points.Count];

            for (int i = 0; i < points.Count; i++)
            {
                int x = i % (m_cellsPerRow + 1);
                // Integer division already gives the row; point index i maps to column i %
                // (cellsPerRow + 1).
                int y = Mathf.FloorToInt((float)(i / (m_cellsPerRow + 1)));

                vertices[i] = PrepareVertex(points[i], new Vector2(x * cellUvWidth, y * cellUvHeight));
            }

            // Vertex indices are offset by the buffer position returned here, so they stay valid
            // when other geometry shares the buffer.
            int verticesIndex = AddToVertexBuffer(vertices);

            // Indexes of vertices are added after vertices stream
            int[] indices = new int[6 * m_cellsPerRow * m_cellsPerColumn];

            int curIndex = 0;

            for (int y = 0; y < m_cellsPerColumn; y++)
            {
                for (int x = 0; x < m_cellsPerRow; x++)
                {
                    // a is the cell's lower-left point and b the point one row above it; each cell
                    // becomes two triangles, (a, b, b+1) and (a+1, b+1, a).
                    int a = y * (m_cellsPerRow + 1) + x;

                    int b = a + (m_cellsPerRow + 1);

                    indices[curIndex++] = verticesIndex + a;
                    indices[curIndex++] = verticesIndex + b;
                    indices[curIndex++] = verticesIndex + b + 1;

                    indices[curIndex++] = verticesIndex + a + 1;
                    indices[curIndex++] = verticesIndex + b + 1;
                    indices[curIndex++] = verticesIndex + a;
                }
            }

            AddToIndexBuffer(indices);
        }
    }
}
