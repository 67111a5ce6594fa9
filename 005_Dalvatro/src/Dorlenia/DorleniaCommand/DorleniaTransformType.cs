/*
 * Six transform properties: local or global position and rotation, plus two scales; LocalPosition
 * is 0.
 */
namespace Dorlenia.DorleniaCommand
{
    public enum DorleniaTransformType
    {
        LocalPosition,
        GlobalPosition,
        LocalRotation,
        GloablRotation,
        Scale,
        LossyScale
    }
}
