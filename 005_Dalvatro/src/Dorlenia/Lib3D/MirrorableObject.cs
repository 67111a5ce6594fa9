/*
 * Switches an object and its hierarchy between normal and X-mirrored states. Awake records the
 * starting parent, local position and local rotation and attaches MirrorableMesh across the
 * hierarchy. When enableMeshMirror is set, SetMirrorX asks each MirrorableMesh to mirror its mesh.
 * It then moves the root to whichever alternate parent, position or rotation is enabled, or back
 * to the recorded originals.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendGameObjects;

namespace Dorlenia.Lib3D
{
    public class MirrorableObject : MonoBehaviour
    {
        public bool beginMirrored = false;

        [Space]
        public bool enableMeshMirror = true;

        [Tooltip("alternative parent to move the object when mirror enabled, ignored if NULL")]
        public Transform mirroredParent;

        /// <summary>
        /// Overwritten in Awake with the actual parent, so a value set in the inspector is not
        /// kept.
        /// </summary>
        public Transform originalParent;

        [Space]
        [ConditionalHide("enableSwapLocalPos", false, true)]
        public bool flipLocalPosOnRoot;

        public bool enableSwapLocalPos = false;

        [ConditionalHide("enableSwapLocalPos", true)]
        [Tooltip("local position to use when mirror is active")]
        public Vector3 mirroredLocalPos;

        public Vector3 originalLocalPos;

        [Space]
        [ConditionalHide("enableSwapLocalRot", false, true)]
        public bool flipAngleOnRoot;

        public bool enableSwapLocalRot = false;

        [ConditionalHide("enableSwapLocalRot", true)]
        [Tooltip("local rotation to use when mirror is active")]
        public Vector3 mirroredLocalEuler;

        public Vector3 originalLocalEuler;

        bool mirrored = false;
        public bool isMirrored{ get{return mirrored;} }

        void Awake()
        {
            // save originals
            originalParent = transform.parent;
            originalLocalPos = transform.localPosition;
            originalLocalEuler = transform.localEulerAngles;

            gameObject.RecursiveAddComponent<MirrorableMesh>();

            // The root flips its own position or angle only when the matching swap is off, so a
            // swapped value is not also flipped.
            GetComponent<MirrorableMesh>().flipLocalPos = flipLocalPosOnRoot && !enableSwapLocalPos;
            GetComponent<MirrorableMesh>().flipLocalRotation = flipAngleOnRoot && !enableSwapLocalRot;
        }

        private void Start()
        {
            if (beginMirrored)
            {
                SetMirrorX(true);
            }
        }

        public void SetMirrorX(bool mirror)
        {
            mirrored = mirror;

            // change UVs and geometry, if requested
            if( enableMeshMirror )
            {
                gameObject.RecursiveCallbackOnComponent<MirrorableMesh> (x => x.SetMirrorX (mirror));
            }

            // Root object transform change
            if ( mirror )
            {
                if (mirroredParent != null)
                {
                    // worldPositionStays is false, so the local values carry over unchanged; the
                    // swaps below then override them if enabled.
                    transform.SetParent(mirroredParent, false);
                }

                if (enableSwapLocalPos)
                {
                    transform.localPosition = mirroredLocalPos;
                }

                if (enableSwapLocalRot)
                {
                    transform.localEulerAngles = mirroredLocalEuler;
                }
            }
            else
            {
                // Reparenting back happens only when a mirrored parent is set, matching the move
                // made when mirroring.
                if (mirroredParent != null)
                {
                    transform.SetParent(originalParent, false);
                }

                if (enableSwapLocalPos)
                {
                    transform.localPosition = originalLocalPos;
                }

                if (enableSwapLocalRot)
                {
                    transform.localEulerAngles = originalLocalEuler;
                }
            }
        }
    }
}
