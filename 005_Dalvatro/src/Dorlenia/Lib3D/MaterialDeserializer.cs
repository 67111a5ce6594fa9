/*
 * Turns an XML description into a SerializableMaterialData carrying a live Material. It requires a
 * MaterialManager in the scene, finds the named shader, builds a material on it and lets each
 * stored property apply itself. FreeDeserializedMaterial reverses this per property and then drops
 * the material reference. A null result from DeserializeMaterial can be passed straight to it,
 * since null is ignored.
 */
using UnityEngine;
namespace Dorlenia.Lib3D
{
    public static class MaterialDeserializer
    {
        public static SerializableMaterialData DeserializeMaterial(string xml)
        {
            if (!SingleAccessPoint<MaterialManager>.instanceIsValid)
            {
                Debug.LogError("MaterialManager instance missing from scene, required by DeserializeMaterial");
                return null;
            }
            SerializableMaterialData loaded = XmlSerialize<SerializableMaterialData>.Deserialize(xml);
            Shader shader = Shader.Find(loaded.shaderName);
            if (shader == null)
            {
                Debug.LogError("Shader '" + loaded.shaderName + "' not found, required by DeserializeMaterial");
                return null;
            }
            Material mat = new Material(shader);
            foreach (SerializableMaterialData.PropertyData prop in loaded.properties)
            {
                prop.SetValueInMaterial(mat);
            }
            loaded.material = mat;
            return loaded;
        }
        
        public static void FreeDeserializedMaterial(  SerializableMaterialData data )
        {
            if (data == null) return;
            foreach (SerializableMaterialData.PropertyData prop in data.properties)
            {
                prop.FreeProperty(data.material);
            }
            data.material = null;
        }
    }
}
