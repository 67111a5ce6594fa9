using UnityEngine;
 
namespace Dorlenia {
    // Dorlenia loosely based on: https://answers.unity.com/questions/1596317/how-to-use-mesh-dispay-and-unitywebrtcvideo.html
    public class FollowRelativeTransform : BaseFollowTransform
    {
        /// <summary>
        /// Optional; when set, the target's world position is expressed in this transform's local
        /// space before being applied.
        /// </summary>
        public Transform referenceSystem;
        
        // We made DoFollow protected this to allow subclasses to implement their methods.
        protected override bool DoFollow(bool forceUpdate)
        {
            bool didFollow = false;

            if (target != null)
            {
                // Check the current rotation with the target rotation and do if there is a change
                if ((followRotation || forceUpdate) && (Quaternion.Angle(this.transform.localRotation, target.rotation) > sqrTolerance))
                {
                    this.transform.localRotation = target.rotation;
                    didFollow = true;
                }
                    
                // Check the current position with the target position and do if there is a change
                if ((followPosition || forceUpdate))
                {
                    // also convert the world position of the target to the world position where the scene is virtually placed
                    var targetPos = referenceSystem == null ? target.position : referenceSystem.InverseTransformPoint(target.position);
                    
                    // Copies the position only when the change exceeds the tolerance, which avoids
                    // setting it again for tiny differences.
                    if ((this.transform.localPosition - targetPos).sqrMagnitude > sqrTolerance)
                    {
                        this.transform.localPosition = targetPos;
                        didFollow = true;
                    }
                }

                // Check the current scale with the target scale and do if there is a change
                if ((followScale || forceUpdate))
                {
                    if ((this.transform.localScale - target.localScale).sqrMagnitude > sqrTolerance)
                    {
                        this.transform.localScale = target.localScale;
                        didFollow = true;
                    }
                }
                
            }
            // True when any of rotation, position or scale changed this call.
            return didFollow;
        }
    }
}
