/*
 * Feeds AIPopup's chatMessages into an EnhancedScroller as its delegate. The row count, row views
 * and row heights all come from that list, and heights are measured on the separate
 * sizeCalculationCell, not on the displayed cells.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;

namespace Dalvatro
{
    public class MessageScroller : MonoBehaviour, IEnhancedScrollerDelegate
    {
        public AIPopup aiPopup;
        public EnhancedScroller enhancedScroller;
        public MessageElem messageElemPrefab;

        [SerializeField]
        public MessageElem sizeCalculationCell;

        private void Awake()
        {
            // Set in Awake so the scroller has its data source before any reload.
            enhancedScroller.Delegate = this;
        }

        #region EnhancedScroller Handlers

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Views are recycled from the prefab pool, so Init rewrites every visible field of the
            // cell.
            var cellView = scroller.GetCellView(messageElemPrefab) as MessageElem;
            var data = aiPopup.chatMessages[dataIndex];
            
            cellView.Init(data);

            return cellView;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return sizeCalculationCell.CalculateSize(aiPopup.chatMessages[dataIndex]);
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return aiPopup.chatMessages.Count;
        }

        #endregion


	    public void ReloadData()
	    {

		    // InitAll runs before ReloadData, and then the view jumps to the newest message.
		    enhancedScroller.InitAll();
		    enhancedScroller.ReloadData();
		    
		    ScrollToLast();
	    }

	    public void ScrollToLast()
	    {
		    // (0,0) is the bottom of a vertical ScrollRect, where the latest message sits.
		    enhancedScroller.ScrollRect.normalizedPosition = new Vector2(0, 0);

	    }
	}
}
