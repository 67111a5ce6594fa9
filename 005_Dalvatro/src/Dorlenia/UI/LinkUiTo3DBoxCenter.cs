/*
 * Pins a UI element over the world-space center of a BoxCollider's bounds by feeding that point to
 * BaseLinkUiTo3D. With no target set, positioning is skipped.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorlenia.UI
{
    [AddComponentMenu( "Dorlenia/UI/LinkTo3D/LinkUiTo3DBoxCenter" )]
    [RequireComponent( typeof( RectTransform ) )]
    public class LinkUiTo3DBoxCenter : BaseLinkUiTo3D
    {
        public BoxCollider target;

        public void SetTarget( BoxCollider obj )
        {
            target = obj;
        }

        protected override bool TargetIsValid()
        {
            return target != null;
        }

        protected override Vector3 GetTargetPos()
        {
            return target.bounds.center;
        }
    }
}
