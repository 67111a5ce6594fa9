using UnityEngine;
using Dorlenia.Lib3D;

public class OCamReader : MonoBehaviour
{
    /// <summary>
    /// Holds a reference to the orbit camera so other components can reach it through this object.
    /// </summary>
    public GestureOrbitCam gestureOrbitCam;
}
