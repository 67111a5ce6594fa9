// Stand-in for the Unity engine's Camera: a placeholder that UI event data names; the engine stand-in's Camera
// replaces this file.
namespace UnityEngine
{
    public class Camera : Behaviour { }
}
