/*
 * Copies a target's local rotation, position and scale onto this object's own transform, and
 * reports whether anything changed. Each frame, Update calls UpdateTransform, which asks the
 * subclass's DoFollow to copy values. UpdateTransform stores the result in hasMoved and invokes
 * movedCallback only on a real change. SetTarget hides the object when the target is null.
 * Otherwise it snaps at once with a forced update.
 */
using UnityEngine;

namespace Dorlenia {
	public abstract class BaseFollowTransform : MonoBehaviour {
		public Transform target;
		public bool followPosition = true, followRotation = true, followScale = false;
		public VoidEvent movedCallback;

		public bool hasMoved { get; private set; }
		/// <summary>
		/// Compared with squared distances for position and scale, but with the plain angle in
		/// degrees from Quaternion.Angle for rotation.
		/// </summary>
		protected const float sqrTolerance = 0.00001f;

		public virtual void SetTarget(Transform newTarget) {
			this.target = newTarget;
			this.gameObject.SetActive(target != null);
			if(target != null)
				UpdateTransform(true);
		}

		public void ImmediateApplyTransform(bool forceUpdate = false) {
			UpdateTransform(forceUpdate);
		}

		void UpdateTransform(bool forceUpdate) {
			// Reset first so hasMoved reads false on frames with no target or no change.
			hasMoved = false;

			if (target != null) {
				hasMoved = DoFollow(forceUpdate);
			}

			if (hasMoved && movedCallback != null) {
				movedCallback.Invoke();
			}
		}

		protected abstract bool DoFollow(bool forceUpdate);
		
		void Update() {
			UpdateTransform(false);
		}
	}

	public class FollowLocalTransform : BaseFollowTransform {

		protected override bool DoFollow(bool forceUpdate) {
			bool hasMoved = false;
			if (target != null) {
				// A forced update copies every channel, even ones whose follow flag is off. This
				// is how SetTarget snaps scale although followScale defaults to false.
				if ((followRotation || forceUpdate) && Quaternion.Angle(transform.localRotation, target.localRotation) > sqrTolerance) {
					transform.localRotation = target.localRotation;
					hasMoved = true;
				}

				if (followPosition || forceUpdate) {
					if ((transform.localPosition - target.localPosition).sqrMagnitude > sqrTolerance) {
						transform.localPosition = target.localPosition;
						hasMoved = true;
					}
				}

				if (followScale || forceUpdate) {
					if ((transform.localScale - target.localScale).sqrMagnitude > sqrTolerance) {
						transform.localScale = target.localScale;
						hasMoved = true;
					}
				}
			}

			return hasMoved;
		}
	}
}
