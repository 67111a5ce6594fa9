/*
 * Base component whose subclasses report whether the VR canvas is enabled.
 */
using UnityEngine;

namespace Dorlenia.UI {
    public abstract class VrCanvasStatusInterface : MonoBehaviour {
        public abstract bool IsVrCanvasEnabled();
    }
}
