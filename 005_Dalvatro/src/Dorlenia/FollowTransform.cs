/*
 * Makes this object copy a target's rotation, position and scale, and, when a target is set,
 * optionally its tag and layer as well.
 */
using UnityEngine;
using Dorlenia.ExtendGameObjects;

namespace Dorlenia
{
    public class FollowTransform : BaseFollowTransform
    {
        public bool followTag;
        public bool followLayer;

        /// <summary>
        /// Tag and layer are copied once here, not on every follow step.
        /// </summary>
        public override void SetTarget(Transform newTarget)
        {
            base.SetTarget(newTarget);
            if(target!=null)
            {
                if (followTag)
                    gameObject.SetTag(target.gameObject.tag);

                if (followLayer)
                    gameObject.layer = target.gameObject.layer;
            }
        }
        

		/// <summary>
		/// forceUpdate copies each part even when its follow flag is off; a part is written only
		/// when it differs by more than sqrTolerance, and the result is true only if something was
		/// written.
		/// </summary>
		protected override bool DoFollow(bool forceUpdate)
        {
            bool updated = false;

            if (target != null)
            {
                if ((followRotation || forceUpdate) && Quaternion.Angle(transform.rotation, target.rotation) > sqrTolerance)
                {
                    transform.rotation = target.rotation;
                    updated = true;
                }
                if ((followPosition || forceUpdate))
                {
                    if ((transform.position - target.position).sqrMagnitude > sqrTolerance)
                    {
                        transform.position = target.position;
                        updated = true;
                    }
                }
                if ((followScale || forceUpdate ))
                {
                    // The target's world scale goes into this object's local scale, which matches
                    // world scale only when this object has no scaled parent.
                    Vector3 scale = target.lossyScale;
                    if ((transform.localScale - scale).sqrMagnitude > sqrTolerance)
                    {
                        transform.localScale = scale;
                        updated = true;
                    }
                }
            }

            return updated;
        }

    }
}
