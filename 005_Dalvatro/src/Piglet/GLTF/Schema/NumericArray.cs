/*
 * Typed array slots for numeric data, from ints and floats through vectors, colors and matrices to
 * texcoords, vertices, normals, tangents and triangles; every array is null in a default struct.
 */
using Piglet.GLTF.Math;

namespace Piglet.GLTF.Schema
{
    public struct NumericArray
    {
        public int[] AsInts;

        public float[] AsFloats;

        public Vector2[] AsVec2s;

        public Vector3[] AsVec3s;

        public Vector4[] AsVec4s;

        public Color[] AsColors;

        public Matrix4x4[] AsMatrix4x4s;

        public Vector2[] AsTexcoords;

        public Vector3[] AsVertices;

        public Vector3[] AsNormals;

        public Vector4[] AsTangents;

        public int[] AsTriangles;
    }
}
