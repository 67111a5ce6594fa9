// Stand-in for the Unity engine's JsonUtility: the engine's field rules, reading and writing through Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsArray || obj is IList) return "{}";
            return Write(obj, t, 0).ToString(prettyPrint ? Formatting.Indented : Formatting.None);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            object target = New(type);
            Fill(target, Parse(json), 0);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            Fill(objectToOverwrite, Parse(json), 0);
        }

        static JObject Parse(string json)
        {
            try
            {
                using var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
                return JToken.ReadFrom(reader) as JObject ?? throw new ArgumentException("JSON must represent an object type.");
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        // ---- writing ----
        static JObject Write(object obj, Type declared, int depth)
        {
            var o = new JObject();
            if (depth > MaxDepth) return o;
            foreach (FieldInfo f in SerializedFields.Fields(declared))
            {
                if (typeof(Object).IsAssignableFrom(f.FieldType) || IsObjectCollection(f.FieldType))
                {
                    object reference = obj == null ? null : f.GetValue(obj);
                    o[f.Name] = IsObjectCollection(f.FieldType) ? new JArray() : (JToken)new JObject(new JProperty("instanceID", reference is Object uo && uo ? uo.GetInstanceID() : 0));
                    continue;
                }
                JToken value = WriteValue(obj == null ? null : f.GetValue(obj), f.FieldType, depth + 1);
                if (value != null) o[f.Name] = value;
            }
            return o;
        }

        static bool IsObjectCollection(Type t) => SerializedFields.IsCollection(t) && typeof(Object).IsAssignableFrom(SerializedFields.ElementType(t));

        static JToken WriteValue(object value, Type t, int depth)
        {
            if (t == typeof(string)) return new JValue((string)value ?? "");
            if (t.IsEnum) return new JValue(Convert.ToInt64(value ?? Activator.CreateInstance(t)));
            if (t == typeof(float)) return new JValue(double.Parse(((float)(value ?? 0f)).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
            if (t == typeof(bool) || t.IsPrimitive) return new JValue(value ?? Activator.CreateInstance(t));
            if (SerializedFields.IsCollection(t))
            {
                if (depth > MaxDepth) return null;
                var a = new JArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value) a.Add(WriteValue(item, SerializedFields.ElementType(t), depth + 1) ?? new JObject());
                return a;
            }
            if (depth > MaxDepth) return null;
            return Write(value, t, depth);
        }

        // ---- reading ----
        static void Fill(object target, JObject json, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (FieldInfo f in SerializedFields.Fields(target.GetType()))
            {
                if (!json.TryGetValue(f.Name, out JToken token) || typeof(Object).IsAssignableFrom(f.FieldType) || IsObjectCollection(f.FieldType)) continue;
                try { f.SetValue(target, ReadValue(token, f.FieldType, f.GetValue(target), depth + 1)); }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException) { }
            }
        }

        static object ReadValue(JToken token, Type t, object existing, int depth)
        {
            if (t == typeof(string)) return token.Type == JTokenType.Null ? null : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            if (t.IsEnum) return token.Type == JTokenType.String ? Enum.Parse(t, (string)token, true) : Enum.ToObject(t, Convert.ToInt64(((JValue)token).Value, CultureInfo.InvariantCulture));
            if (t == typeof(bool)) return token.Type == JTokenType.Boolean ? (bool)token : Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture) != 0;
            if (t.IsPrimitive)
            {
                object raw = ((JValue)token).Value;
                if (raw is string s) raw = double.Parse(s, CultureInfo.InvariantCulture);
                if (t != typeof(float) && t != typeof(double) && raw is double d) raw = Math.Truncate(d);
                return Convert.ChangeType(raw, t, CultureInfo.InvariantCulture);
            }
            if (SerializedFields.IsCollection(t))
            {
                if (!(token is JArray array)) return existing;
                var items = new List<object>();
                Type e = SerializedFields.ElementType(t);
                foreach (JToken item in array) items.Add(ReadValue(item, e, null, depth + 1));
                return SerializedFields.MakeCollection(t, items);
            }
            object target = existing ?? New(t);
            if (token is JObject obj) Fill(target, obj, depth);
            return target;
        }

        /// <summary>A new instance as the engine's serializer makes one: by its parameterless constructor, else with none run.</summary>
        static object New(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
    }
}
