/*
 * Feeds the browser's filtered list to an EnhancedScroller. It registers itself as the scroller's
 * delegate and answers count, size and cell requests from
 * MultimediaBrowserUI.multimediaListToShow.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;

namespace Dalvatro
{
    public class MultimediaScroller : MonoBehaviour, IEnhancedScrollerDelegate
    {
        public MultimediaBrowserUI browserUI;
        public EnhancedScroller enhancedScroller;
        public MultimediaElem multimediaElemPrefab;

        private void Awake()
        {
            enhancedScroller.Delegate = this;
        }
        
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Reuses a pooled cell when one is free, and passes dataIndex to Init so the row
            // stripes follow each entry's position in the data.
            MultimediaElem cellView = scroller.GetCellView(multimediaElemPrefab) as MultimediaElem;
            MultimediaData element = browserUI.multimediaListToShow[dataIndex];
            cellView.Init(element, dataIndex);
            return cellView;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every row takes the prefab's height, whatever its data.
            return multimediaElemPrefab.GetComponent<RectTransform>().sizeDelta.y;
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return browserUI.multimediaListToShow.Count;
        }

        /// <summary>
        /// ReloadData rebuilds every cell; saving and restoring ScrollPosition keeps the view where
        /// it was.
        /// </summary>
        public void RefreshDataWithoutScroll()
        {
            var pos = enhancedScroller.ScrollPosition;
            enhancedScroller.ReloadData();
            enhancedScroller.ScrollPosition = pos;
        }
    }
}
