/*
 * Two animation clip kinds, Legacy or Mecanim; Legacy is 0 and the default.
 */
namespace Piglet
{
    public enum AnimationClipType
    {
        Legacy,
        Mecanim
    }
}
