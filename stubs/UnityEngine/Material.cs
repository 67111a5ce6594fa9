// Stand-in for the Unity engine's Shader and Material: named properties are kept; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        Shader(string name) { this.name = name; }

        public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader(name);

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        static readonly Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();

        public static void SetGlobalVector(string name, Vector4 value) { lock (globalVectors) globalVectors[name] = value; }

        internal static string NameOf(int id) { lock (ids) foreach (var p in ids) if (p.Value == id) return p.Key; return null; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public string[] shaderKeywords { get => new List<string>(keywords).ToArray(); set { keywords.Clear(); keywords.UnionWith(value); } }
        public bool enableInstancing { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        T Get<T>(string name, T fallback) => properties.TryGetValue(name, out object v) && v is T t ? t : fallback;
        static string N(int id) => Shader.NameOf(id) ?? id.ToString();

        public bool HasProperty(string name) => properties.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        public bool HasProperty(int id) => HasProperty(N(id));
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetColor(int id, Color value) => SetColor(N(id), value);
        public Color GetColor(string name) => Get(name, Color.white);
        public Color GetColor(int id) => GetColor(N(id));
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetFloat(int id, float value) => SetFloat(N(id), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int id) => GetFloat(N(id));
        public void SetInt(string name, int value) => properties[name] = (float)value;
        public void SetInt(int id, int value) => SetInt(N(id), value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int id) => GetInt(N(id));
        public void SetInteger(string name, int value) => SetInt(name, value);
        public int GetInteger(string name) => GetInt(name);
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetVector(int id, Vector4 value) => SetVector(N(id), value);
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public Vector4 GetVector(int id) => GetVector(N(id));
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public void SetTexture(int id, Texture value) => SetTexture(N(id), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int id) => GetTexture(N(id));
        public void SetTextureScale(string name, Vector2 value) => properties[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
        public void SetTextureOffset(string name, Vector2 value) => properties[name + "_ST_offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public void SetMatrix(string name, Matrix4x4 value) => properties[name] = value;
        public Matrix4x4 GetMatrix(string name) => Get(name, Matrix4x4.identity);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void SetOverrideTag(string tag, string value) => properties["tag:" + tag] = value;
        public string GetTag(string tag, bool searchFallbacks) => Get("tag:" + tag, "");
        public void CopyPropertiesFromMaterial(Material mat) { foreach (var p in mat.properties) properties[p.Key] = p.Value; }
        public string[] GetTexturePropertyNames() { var names = new List<string>(); foreach (var p in properties) if (p.Value is Texture) names.Add(p.Key); return names.ToArray(); }
    }

    [System.Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }
}
