// Stand-in for the Unity engine's Resources: reads the Resources/ folders shipped beside the code (copied next to
// the program). A ScriptableObject is a JSON ".asset" file of its fields (a field naming another asset holds
// {"$resource": path}); a prefab is a JSON ".prefab" file of its objects, their component types and field values;
// any other file is a TextAsset. A missing resource gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object assetValue;
        public Object asset => assetValue;
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        public byte[] bytes => data;
        public long dataSize => data.Length;
        public override string ToString() => text;
    }

    public static partial class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        /// <summary>The folder that holds the shipped resources.</summary>
        public static string folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Forgets the loaded assets, as a new run of the player does.</summary>
        internal static void Unload() { lock (loaded) loaded.Clear(); }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = Find(path);
            if (file == null) return null;
            lock (loaded)
            {
                if (loaded.TryGetValue((file, systemTypeInstance), out Object cached) && cached) return cached;
                Object result = Read(file, systemTypeInstance);
                if (result != null) { result.name = Path.GetFileNameWithoutExtension(file); loaded[(file, systemTypeInstance)] = result; }
                return result;
            }
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset is loaded and the request completed before it is returned, unlike Unity,
            // where the load goes on over later frames.
            var request = new ResourceRequest { assetValue = Load(path, type) };
            request.Complete();
            return request;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(folder, path);
            if (!Directory.Exists(dir)) return Array.Empty<Object>();
            return Directory.GetFiles(dir).Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'), type)).Where(o => o != null).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll(typeof(T), true).Cast<T>().ToArray();
        /// <summary>
        /// Does nothing here, so a later Load of the same path still returns the cached object;
        /// Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// Nothing is freed here and the operation is already complete; Unity unloads assets that
        /// nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }

        static string Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string full = Path.Combine(folder, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f).FirstOrDefault();
        }

        static partial void ReadMedia(string file, Type type, ref Object result);

        static Object Read(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".prefab")
            {
                GameObject prefab = Prefabs.Load(JObject.Parse(File.ReadAllText(file)));
                if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
                return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : null;
            }
            if (ext == ".asset")
            {
                string json = File.ReadAllText(file);
                Type assetType = JObject.Parse(json).Value<string>("$type") is string name ? Prefabs.TypeByName(name) : type;
                if (assetType == null || !typeof(ScriptableObject).IsAssignableFrom(assetType) || !type.IsAssignableFrom(assetType)) return null;
                return ScriptableObject.Create(assetType, so => { SerializedFields.InitNulls(so); Prefabs.Fill(so, JObject.Parse(json), null); });
            }
            Object media = null;
            ReadMedia(file, type, ref media);
            if (media != null) return media;
            return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(file)) : null;
        }
    }

    /// <summary>Builds a prefab asset from its JSON: {"name", "active", "components": [{"$type", fields…}], "children": […]}.
    /// A field that names another object of the prefab holds {"$ref": "child/path", "$type": "Component type"}; one
    /// that names a resource holds {"$resource": "path"}.</summary>
    internal static class Prefabs
    {
        internal static Type TypeByName(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);

        internal static GameObject Load(JObject json)
        {
            var fills = new List<(Component, JObject)>();
            GameObject root;
            EngineLoop.buildingAsset++;
            try { root = Build(json, fills); }
            finally { EngineLoop.buildingAsset--; }
            foreach ((Component c, JObject fields) in fills) Fill(c, fields, root);
            return root;
        }

        static GameObject Build(JObject json, List<(Component, JObject)> fills)
        {
            var go = new GameObject(json.Value<string>("name") ?? "GameObject", true);
            if (json.Value<bool?>("rect") == true) go.AddComponent<RectTransform>();
            if (json.Value<bool?>("active") == false) go.SetActive(false);
            foreach (JObject c in json["components"] ?? new JArray())
            {
                Type t = TypeByName(c.Value<string>("$type")) ?? throw new InvalidOperationException("Unknown component type " + c.Value<string>("$type"));
                Component component = go.GetComponent(t) is Component existing && (t == typeof(Transform) || t == typeof(RectTransform)) ? existing : go.AddComponent(t);
                if (component is MonoBehaviour) SerializedFields.InitNulls(component);
                fills.Add((component, c));
            }
            foreach (JObject child in json["children"] ?? new JArray())
                Build(child, fills).transform.SetParent(go.transform, false);
            return go;
        }

        internal static void Fill(Object c, JObject fields, GameObject root)
        {
            JsonUtility.FromJsonOverwrite(fields.ToString(), c);
            FillReferences(c, fields, root);
        }

        /// <summary>Sets the fields that name objects, in the target and in the serializable objects it holds.</summary>
        static void FillReferences(object target, JObject fields, GameObject root)
        {
            foreach (JProperty p in fields.Properties())
            {
                System.Reflection.FieldInfo f = SerializedFields.Fields(target.GetType()).FirstOrDefault(x => x.Name == p.Name);
                if (f == null) continue;
                if (typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(target, Resolve(p.Value, f.FieldType, root));
                else if (SerializedFields.IsCollection(f.FieldType) && typeof(Object).IsAssignableFrom(SerializedFields.ElementType(f.FieldType)))
                    f.SetValue(target, SerializedFields.MakeCollection(f.FieldType, p.Value.Select(v => (object)Resolve(v, SerializedFields.ElementType(f.FieldType), root)).ToList()));
                else if (p.Value is JObject o && !f.FieldType.IsValueType && f.GetValue(target) is object nested) FillReferences(nested, o, root);
                else if (p.Value is JArray a && f.GetValue(target) is System.Collections.IList list)
                    for (int i = 0; i < a.Count && i < list.Count; i++)
                        if (a[i] is JObject item && list[i] != null && !list[i].GetType().IsValueType) FillReferences(list[i], item, root);
            }
        }

        static Object Resolve(JToken value, Type type, GameObject root)
        {
            if (!(value is JObject o)) return null;
            if (o.Value<string>("$resource") is string path) return Resources.Load(path, type);
            if (!(o.Value<string>("$ref") is string refPath)) return null;
            Transform t = refPath.Length == 0 ? root.transform : root.transform.Find(refPath);
            if (t == null) return null;
            if (type == typeof(GameObject)) return t.gameObject;
            Type wanted = o.Value<string>("$type") is string tn ? TypeByName(tn) ?? type : type;
            return t.gameObject.GetComponent(wanted);
        }
    }
}
