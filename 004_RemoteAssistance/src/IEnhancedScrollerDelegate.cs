using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RemoteAssistance
{
    /// <summary>
    /// The delegate for the <see cref="EnhancedScroller"/>. 
    /// Anything that needs to send data to the EnhancedScroller needs to implement this interface.
    /// </summary>
    public interface IEnhancedScrollerDelegate
    {
        /// <summary>
        /// The <see cref="EnhancedScroller"/> will call this function to find out how many cells
        /// are in the scroller.
        /// </summary>
        /// <param name="scroller">The instance of the <see cref="EnhancedScroller"/> that is requesting the size.</param>
        /// <returns>The number of cells. This is typically from a List.Count or similar property.</returns>
        int GetNumberOfCells(EnhancedScroller scroller);

        /// <summary>
        /// The <see cref="EnhancedScroller"/> will call this function to find out how large each cell in the
        /// list should be.
        /// </summary>
        /// <param name="scroller">The instance of the <see cref="EnhancedScroller"/> that is requesting the cell size.</param>
        /// <param name="dataIndex">The index of the data object associated with this cell.</param>
        /// <returns>Width or height of the cell, depending on the layout type.</returns>
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

        /// <summary>
        /// The <see cref="EnhancedScroller"/> will call this function to get the cell view for a
        /// specific data index and cell index.
        /// </summary>
        /// <param name="scroller">The instance of the <see cref="EnhancedScroller"/> that is asking for the cell view.</param>
        /// <param name="dataIndex">The index of the data object associated with this cell.</param>
        /// <param name="cellIndex">Usually used in grid layouts where the <see cref="EnhancedScroller"/> may ask for more the one cell per row.</param>
        /// <returns>The cell view to display.</returns>
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }
}
