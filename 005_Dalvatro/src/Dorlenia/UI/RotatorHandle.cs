/*
 * Drag handle that moves on a circle of the given radius and publishes its direction as an angle
 * in degrees through an optional NotifyParam. Dragging turns the pointer position relative to the
 * parent's centre into an angle, snaps it and writes the param; a change of the param from
 * elsewhere moves the handle without snapping. The param holds the angle with the opposite sign,
 * so positive degrees run clockwise on screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Dorlenia.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class RotatorHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public float radius = 100f;

		[Space]
		[Tooltip("Snap positions, in degree")]
		public List<float> snapPositions = new List<float>();
		[Tooltip("Snap tolerance in degree")]
		public float snapTolerance = 3f;

		/// <summary>
		/// Pivot of the rotation, taken once in Awake as the centre of the parent's rect in its local
		/// space; later parent resizes are not picked up.
		/// </summary>
		private Vector2 center;

		/// <summary>
		/// Current angle in radians, counter-clockwise from the +x axis in local UI space.
		/// </summary>
		public float angle;
		private NotifyParam<float> paramAngle;

		private RectTransform xform;
		private RectTransform parentXform;

		void Awake()
		{
			xform = GetComponent<RectTransform>();
			parentXform = xform.parent.GetComponent<RectTransform>();
			angle = 0f;
			center = parentXform.rect.center;
			SetHandlePos();
		}

        private void OnDestroy()
        {
			if(paramAngle != null)
				paramAngle.valueChanged -= AngleChanged;
        }

        /// <summary>
        /// The old param is unsubscribed first, and the new one is read immediately so the handle
        /// matches it before any change arrives.
        /// </summary>
        public void SetParam(NotifyParam<float> param)
		{
			if(paramAngle != null)
				paramAngle.valueChanged -= AngleChanged;

			paramAngle = param;

			if (paramAngle != null)
			{
				AngleChanged();
				paramAngle.valueChanged += AngleChanged;
			}
		}
		private void AngleChanged()
        {
			// Example: a param value of 90 gives an angle of -π/2 and places the handle at (0,
			// -radius), straight below its anchor.
			angle = Mathf.Deg2Rad * (-paramAngle.Value);
			Vector2 v = new Vector2(Mathf.Cos(angle)*radius, Mathf.Sin(angle)*radius);
			xform.anchoredPosition = v;
		}

		private void SetHandlePos()
		{
            // Snaps, positions the handle and writes back -angle in degrees, the inverse of the
            // conversion in AngleChanged.
            angle = MathUtility.SnapAngleRad(angle, snapPositions, snapTolerance);
            Vector2 v = new Vector2(Mathf.Cos(angle)*radius, Mathf.Sin(angle)*radius);
			xform.anchoredPosition = v;

			if (paramAngle != null)
				paramAngle.Value = Mathf.Rad2Deg * (-angle);
		}

		public void OnBeginDrag(PointerEventData e)
		{ }

		public void OnDrag(PointerEventData e)
		{
			Vector2 localMousePos;
			// A null camera maps screen points correctly for a Screen Space Overlay canvas.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parentXform, e.position, null, out localMousePos);
			Vector2 dir	= localMousePos - center;
			angle		= Mathf.Atan2(dir.y, dir.x);

            SetHandlePos();
        }

		public void OnEndDrag(PointerEventData e)
		{
            Vector2 localMousePos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parentXform, e.position, null, out localMousePos);
            Vector2 dir = localMousePos - center;
            angle = Mathf.Atan2(dir.y, dir.x);

            SetHandlePos();
        }
	}
}
