/*
 * Import steps from Read to Animation, with None last at 12, so the default value is Read.
 */
namespace Piglet
{
    public enum GltfImportStep
    {
        Read,
        Download,
        Parse,
        Buffer,
        Image,
        Texture,
        Material,
        Mesh,
        Node,
        MorphTarget,
        Skin,
        Animation,
        None
    }
}
