// Stand-in for Piglet's glTF math types: the element types of decoded accessor data (NumericArray), of which no member is used.
namespace Piglet.GLTF.Math
{
    public struct Vector2 { }
    public struct Vector3 { }
    public struct Vector4 { }
    public struct Color { }
    public struct Matrix4x4 { }
}
