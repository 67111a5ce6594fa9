#define MIRROR_PERF_REWORK
using UnityEngine;
using UnityEngine.Events;

namespace Dorlenia.Lib3D
{
	public class ScalingObject : MonoBehaviour
	{
		[field: HideInInspector]
		public event VoidEvent halfScalingEvent;
		[field: HideInInspector]
		public event VoidEvent scalingEndedEvent;

		public bool isScaling => scaling;
		public Vector3 originalScale => _originalScale;

		public void ScaleTo(Vector3 destScale, float duration = 0.3f)
		{
			scaling = true;
			time = 0;
			prevTime = 0;
			halfReached = false;
			this.duration = duration;
			beginScale = transform.localScale;
			endScale = destScale;

			if (duration <= 0)
				ForceEndScaling();
		}

		public void ForceEndScaling()
		{
			if (scaling)
			{
				scaling = false;
				transform.localScale = endScale;
				FireHalfEvent();
				if (scalingEndedEvent != null)
				{
					var scalingEndedEventCopy = scalingEndedEvent;
					scalingEndedEvent = null;

					if (scalingEndedEventCopy != null)
						scalingEndedEventCopy();
				}
			}
		}

		public void FireHalfEvent()
		{
			if (!halfReached)
			{
				halfReached = true;
				if (halfScalingEvent != null)
				{
					var halfScalingEventCopy = halfScalingEvent;
					halfScalingEvent = null;
					halfScalingEventCopy();
				}
			}
		}

		public void ResetEvents()
		{
			scalingEndedEvent = null;
			halfScalingEvent = null;
		}

		public void ResetScaling()
		{
			scaling = false;
			transform.localScale = originalScale;
			ResetEvents();
		}

		protected virtual void Start()
		{
			_originalScale = transform.localScale;
		}

		private bool halfReached = false;
		private Vector3 _originalScale = new Vector3();

		private void Update()
		{
			if (scaling)
			{
				time += Time.deltaTime / duration;
				float t = Mathf.SmoothStep(0.0f, 1.0f, time);

				if (!halfReached && t >= 0.5F)
					FireHalfEvent();

				if (t >= 1.0F)
					ForceEndScaling();
				else
				{
					Vector3 newScale = Vector3.Lerp(beginScale, endScale, t);

#if MIRROR_PERF_REWORK
					// workaround: mirroring with negative scale triggers calculation that sometimes throws NRE
					// so we update at most 10 times per second to avoid perf issues
					const float MirrorUpdateDelayStep = 0.1f;
					// note: with big x animation duration this delay may be huge, thats why we check only signs, not scale values
					if (transform.lossyScale.x < 0)
					{
						// detect time step overall last update time, not last sub-sequence update, so early return
						var delay = Mathf.Abs(time - prevTime);
						if (delay < MirrorUpdateDelayStep)
							return;
						prevTime = time;
					}
#endif

					transform.localScale = newScale;
				}
			}
		}

		private bool scaling = false;
		private float time = 0;
		private float prevTime = 0;
		private float duration = 0;

		private Vector3 beginScale;
		private Vector3 endScale;
	}
}
