/*
 * A table that scrolls horizontally inside the checklist's vertical scroll view. It sizes its
 * LayoutElement from its content and sends each drag either to its own ScrollRect or to
 * checklistScrollRect, decided once when the drag begins. checklistScrollRect must be set before
 * any drag, which the checklist panel does when it fills a page.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dalvatro
{
	public class ChecklistPlayTable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[SerializeField] private ScrollRect scrollRect = null;
		[SerializeField] private LayoutElement layoutElement = null;
		[HideInInspector] public ScrollRect checklistScrollRect;

		private bool scrollingOnParent;

		public Transform Content => scrollRect.content;

		/// <summary>
		/// Resets minHeight to 0, then adds a single row height: the row's sizeDelta.y when it has
		/// a HorizontalLayoutGroup, otherwise 60.
		/// </summary>
		public void AddRowHeight(GameObject rowPrefab)
		{
			layoutElement.minHeight = 0;
			layoutElement.preferredHeight = -1;
			VerticalLayoutGroup verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
			HorizontalLayoutGroup horizontalLayoutGroupRow = rowPrefab.GetComponent<HorizontalLayoutGroup>();
			float rowHeight = verticalLayoutGroup.padding.bottom + verticalLayoutGroup.padding.top;
			if (horizontalLayoutGroupRow != null)
			{
				rowHeight = ((RectTransform)rowPrefab.transform).sizeDelta.y;
			} else
			{
				// if we don't have a horzontal layout we probably have a layout element!!!
				rowHeight = 60;
			}
			if (layoutElement.preferredHeight < 0)
			{
				layoutElement.preferredHeight = 0;
			}
			layoutElement.minHeight += rowHeight;
		}

		public void ApplyProperHeight()
		{
			layoutElement.preferredHeight = -1;
			VerticalLayoutGroup verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
			float horizontalScrollHeight = 0; // enough to hide the scroll bar
			if (scrollRect.horizontalScrollbar != null && scrollRect.horizontalScrollbar.gameObject.activeInHierarchy)
			{
				horizontalScrollHeight = scrollRect.horizontalScrollbar.GetComponent<RectTransform>().sizeDelta.y;
			}
			// For example, content 300 high, padding 10 and 10, spacing 5 and a visible 20-high
			// scrollbar gives a minHeight of 345.
			layoutElement.minHeight = ((RectTransform)Content).sizeDelta.y +
				verticalLayoutGroup.padding.bottom +
				verticalLayoutGroup.spacing +
				verticalLayoutGroup.padding.top +
				horizontalScrollHeight;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			// The first movement decides the direction; a delta of (3, 8) is mostly vertical, so
			// the outer view scrolls and the table's horizontal scrolling is turned off.
			scrollingOnParent = Mathf.Abs(eventData.delta.y) > Mathf.Abs(eventData.delta.x);
			scrollRect.horizontal = !scrollingOnParent;
			checklistScrollRect.vertical = scrollingOnParent;
			if (scrollingOnParent)
			{
				checklistScrollRect.OnBeginDrag(eventData);
			}
			else
			{
				scrollRect.OnBeginDrag(eventData);
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (scrollingOnParent)
			{
				checklistScrollRect.OnDrag(eventData);
			}
			else
			{
				scrollRect.OnDrag(eventData);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (scrollingOnParent)
			{
				checklistScrollRect.OnEndDrag(eventData);
			}
			else
			{
				scrollRect.OnEndDrag(eventData);
			}
			// Restores the defaults after each drag: table horizontal scrolling off and outer
			// vertical scrolling on.
			scrollingOnParent = true;
			scrollRect.horizontal = false;
			checklistScrollRect.vertical = true;
		}
	}
}
