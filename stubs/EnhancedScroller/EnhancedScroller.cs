// Stand-in for the EnhancedScroller asset (EnhancedUI.EnhancedScroller): ReloadData asks the delegate for the number
// of cells and builds every cell view (instances of the cell prefab) under the scroll rect's content, laid out one
// after another along the scroll axis. Cells are not recycled and nothing is drawn. The delegates live in
// 005_Dalvatro/src/EnhancedUI.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public int dataIndex;
        public int cellIndex;

        public virtual void RefreshCellView() { }
    }

    [RequireComponent(typeof(ScrollRect))]
    public class EnhancedScroller : MonoBehaviour
    {
        public enum TweenType { immediate }

        readonly List<EnhancedScrollerCellView> cellViews = new List<EnhancedScrollerCellView>();
        readonly List<float> offsets = new List<float>();
        float scrollSize, scrollPosition;

        public IEnhancedScrollerDelegate Delegate { get; set; }
        public ScrollRect ScrollRect { get; private set; }
        public int StartDataIndex => 0;
        public int EndDataIndex => cellViews.Count - 1;

        public float ScrollPosition
        {
            get => scrollPosition;
            set => scrollPosition = Mathf.Clamp(value, 0f, scrollSize);
        }

        bool vertical => ScrollRect.vertical || !ScrollRect.horizontal;

        void Awake() => InitAll();

        /// <summary>Finds the scroll rect and gives it a content container if it has none.</summary>
        public void InitAll()
        {
            ScrollRect = GetComponent<ScrollRect>();
            if (ScrollRect.content != null) return;
            var container = new GameObject("Container", typeof(RectTransform));
            container.transform.SetParent(transform, false);
            ScrollRect.content = (RectTransform)container.transform;
        }

        public void ReloadData(float scrollPositionFactor = 0f)
        {
            if (ScrollRect == null) InitAll();
            foreach (EnhancedScrollerCellView view in cellViews)
                if (view != null) { view.gameObject.SetActive(false); Destroy(view.gameObject); }
            cellViews.Clear();
            offsets.Clear();
            scrollSize = 0f;
            int count = Delegate?.GetNumberOfCells(this) ?? 0;
            for (int i = 0; i < count; i++)
            {
                float size = Delegate.GetCellViewSize(this, i);
                EnhancedScrollerCellView view = Delegate.GetCellView(this, i, i);
                offsets.Add(scrollSize);
                if (view != null)
                {
                    view.dataIndex = i;
                    view.cellIndex = i;
                    view.transform.SetParent(ScrollRect.content, false);
                    cellViews.Add(view);
                    if (view.transform is RectTransform rt)
                    {
                        rt.sizeDelta = vertical ? new Vector2(rt.sizeDelta.x, size) : new Vector2(size, rt.sizeDelta.y);
                        rt.anchoredPosition = vertical ? new Vector2(rt.anchoredPosition.x, -scrollSize) : new Vector2(scrollSize, rt.anchoredPosition.y);
                    }
                }
                scrollSize += size;
            }
            RectTransform content = ScrollRect.content;
            content.sizeDelta = vertical ? new Vector2(content.sizeDelta.x, scrollSize) : new Vector2(scrollSize, content.sizeDelta.y);
            ScrollPosition = scrollPositionFactor * scrollSize;
        }

        /// <summary>A new instance of <paramref name="cellPrefab"/> under the content, active.</summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            if (ScrollRect == null) InitAll();
            EnhancedScrollerCellView view = Instantiate(cellPrefab, ScrollRect.content, false);
            view.gameObject.SetActive(true);
            return view;
        }

        public void RefreshActiveCellViews()
        {
            foreach (EnhancedScrollerCellView view in cellViews.ToArray())
                if (view != null) view.RefreshCellView();
        }

        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true,
            TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null)
        {
            if (dataIndex >= 0 && dataIndex < offsets.Count) ScrollPosition = offsets[dataIndex];
            jumpComplete?.Invoke();
        }
    }
}
