// Stand-in for the Unity engine's Unity.Profiling: markers measure nothing.
namespace Unity.Profiling
{
    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(string name) { }
    }
}
