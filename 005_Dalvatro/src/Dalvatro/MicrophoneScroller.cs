/*
 * Feeds an EnhancedScroller with one MicrophoneItem per entry in AudioOptions.selectableDevices,
 * acting as its delegate for cell count, size and views.
 */
using EnhancedUI;
using FrameS;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

namespace Dalvatro
{
    public class MicrophoneScroller : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [SerializeField] AudioOptions audioOptions = default;
        [SerializeField] MicrophoneItem microphoneItemPrefab = default;
        [SerializeField] EnhancedScroller enhancedScroller = default;

        void Awake()
        {
            // Set in Awake so the scroller has a data source before it asks for cells.
            enhancedScroller.Delegate = this;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Cells come from the scroller's recycled pool of the prefab and are set up again with
            // the name at dataIndex each time they are shown.
            var view = scroller.GetCellView(microphoneItemPrefab) as MicrophoneItem;

            string microphoneName = audioOptions.selectableDevices[dataIndex];
            view.Init(microphoneName, this.audioOptions);

            return view;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every row uses the prefab's height, so all cells are the same size.
            return microphoneItemPrefab.GetComponent<RectTransform>().sizeDelta.y;
        }


        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return audioOptions.selectableDevices.Count;
        }

        /// <summary>
        /// Rebuilds the whole microphone list and optionally jumps to the given item.
        /// </summary>
        public void RefreshView(int jumpToIndex = -1)
        {
            enhancedScroller.InitAll();
            enhancedScroller.ReloadData(0f);
            if (jumpToIndex != -1)
            {
                enhancedScroller.JumpToDataIndex(jumpToIndex);
            }
        }
    }
}
