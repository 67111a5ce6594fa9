/*
 * Pins a UI element over a Transform's world position through BaseLinkUiTo3D. The target comes
 * from the inspector or SetTarget. A null target leaves the element where it was last placed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorlenia.UI
{
    [AddComponentMenu( "Dorlenia/UI/LinkTo3D/LinkUiTo3DPivot" )]
    [RequireComponent( typeof( RectTransform ) )]
    public class LinkUiTo3DPivot : BaseLinkUiTo3D
    {
        public Transform target;

        public void SetTarget( Transform obj )
        {
            target = obj;
        }

        protected Transform GetTarget()
        {
            return target;
        }

        protected override bool TargetIsValid()
        {
            return target != null;
        }

        protected override Vector3 GetTargetPos()
        {
            return target.position;
        }
    }
}
