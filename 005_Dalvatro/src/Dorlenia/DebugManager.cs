/*
 * Holds the debug material and the arrow and sphere prefabs, and hands out gizmo instances through
 * static helpers that fill or clear a reference owned by the caller.
 */
using UnityEngine;

namespace Dorlenia
{
    /// <summary>
    /// Class for managing debug shapes in (gizmo like) editor, without using actual Gizmo, to eventually display in future
    /// a list of contrained parameters
    /// </summary>
    public class DebugManager : SingleAccessPoint<DebugManager>
    {
        [Header("Prefabs")]
        public Material debugMaterial;
        public DebugGizmo arrowPrefab;
        public DebugGizmo spherePrefab;


        public bool enableDebug;

        //convenience
        public static bool debugEnabled
        {
            get
            {
                // Returns false rather than failing when no valid instance exists, so callers can
                // test it at any time.
                if (!instanceIsValid) return false;
                return instance.enableDebug;
            }
        }

        /// <summary>
        /// Creates an arrow only when the caller's slot is empty, so repeated calls reuse one
        /// gizmo; the result stays null if no valid instance exists.
        /// </summary>
        public static DebugGizmo GetArrow(ref DebugGizmo curGizmo)
        {
            if (curGizmo == null && instanceIsValid)
            {
                curGizmo = Instantiate(instance.arrowPrefab);
            }
            return curGizmo;
        }

        public static DebugGizmo GetSphere(ref DebugGizmo curGizmo)
        {
            if (curGizmo == null && instanceIsValid)
            {
                curGizmo = Instantiate(instance.spherePrefab);
            }
            return curGizmo;
        }


        /// <summary>
        /// Nulling the caller's reference lets the next GetArrow or GetSphere build a fresh gizmo.
        /// </summary>
        public static void DestroyGizmo(ref DebugGizmo arrow)
        {
            if (arrow != null)
            {
                Destroy(arrow.gameObject);
                arrow = null;
            }
        }


    }
}
