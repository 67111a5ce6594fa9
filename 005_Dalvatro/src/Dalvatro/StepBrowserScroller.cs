/*
 * Feeds StepBrowser's stepListToShow to an EnhancedScroller. It registers itself as the scroller's
 * delegate in Awake, reports one cell per list entry at the prefab's fixed height, and initialises
 * each recycled StepElem with its entry. Its helpers let StepBrowser rebuild every cell or only
 * redraw the visible ones.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using Dorlenia.UI;

namespace Dalvatro
{
    public class StepBrowserScroller : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [SerializeField]
        private StepBrowser stepBrowser;
        [SerializeField]
        private EnhancedScroller enhancedScroller;
        [SerializeField]
        private StepElem stepElemPrefab;

        void Awake()
        {
            enhancedScroller.Delegate = this;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // The scroller hands back a pooled cell made from the prefab, so Init must reset all
            // of the cell's state for the new entry.
            StepElem stepElem = scroller.GetCellView(stepElemPrefab) as StepElem;

            var stepDAO = stepBrowser.stepListToShow[dataIndex];

            stepElem.Init(stepDAO, stepBrowser);

            return stepElem;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every row uses the prefab height, whatever its dataIndex.
            return stepElemPrefab.GetComponent<RectTransform>().sizeDelta.y;
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return stepBrowser.stepListToShow.Count;
        }

        public void RefreshDataWithoutScroll()
        {
            // Saving and restoring ScrollPosition keeps the view in place across the reload.
            var pos = enhancedScroller.ScrollPosition;
            enhancedScroller.ReloadData();
            enhancedScroller.ScrollPosition = pos;
        }

        public void ReloadData()
        {
            enhancedScroller.ReloadData();
        }

        public void RefreshActiveCellViews()
        {
            enhancedScroller.RefreshActiveCellViews();
        }
    }
}
