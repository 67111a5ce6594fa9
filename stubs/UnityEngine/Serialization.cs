// Stand-in for the Unity engine's serializer rules (which fields count), shared by JsonUtility, Instantiate and
// the Resources loader; and the copy that Instantiate makes of an object, its children and components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        static readonly HashSet<Type> stops = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(ValueType) };

        /// <summary>The fields the engine serializes: public or [SerializeField], not static, const, readonly or [NonSerialized], of a serializable type; base class first.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out FieldInfo[] found)) return found;
                var chain = new List<Type>();
                for (Type t = type; t != null && !stops.Contains(t); t = t.BaseType) chain.Insert(0, t);
                found = chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType))
                    .ToArray();
                cache[type] = found;
                return found;
            }
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition || t.Namespace?.StartsWith("System") == true) return false;
            if (t.Assembly == EngineAssembly && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsElement(Type t) => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(t);

        /// <summary>What the engine's serializer leaves in an object it loaded from a scene or an asset: strings, arrays,
        /// lists and nested serializable objects are never null (nesting stops at depth 10).</summary>
        internal static void InitNulls(object target, int depth = 0)
        {
            if (depth > 10) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum) continue;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (IsCollection(t)) value = MakeCollection(t, Array.Empty<object>());
                    else if (!t.IsValueType && depth < 10) value = Activator.CreateInstance(t, true);
                    else continue;
                    f.SetValue(target, value);
                }
                if (!t.IsValueType && !IsCollection(t) && t != typeof(string) && !typeof(Events.UnityEventBase).IsAssignableFrom(t)) InitNulls(value, depth + 1);
            }
        }

        internal static bool IsCollection(Type t) => t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        internal static object MakeCollection(Type t, IList items)
        {
            Type e = ElementType(t);
            if (t.IsArray)
            {
                Array a = Array.CreateInstance(e, items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            var list = (IList)Activator.CreateInstance(t);
            foreach (object item in items) list.Add(item);
            return list;
        }
    }

    /// <summary>The copy Instantiate makes: the objects, their components, then the fields, with references into the copy remapped.</summary>
    internal static class ObjectCloner
    {
        static readonly HashSet<string> engineState = new HashSet<string> { "gameObjectValue", "destroyed", "instanceId", "awoken", "started", "parentValue", "children", "objectName" };

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false);
            map[source] = copy;
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (source.transform is RectTransform) copy.ReplaceTransform(new RectTransform());
            map[source.transform] = copy.transform;
            if (!source.activeSelf) copy.SetActive(false);
            foreach (Component c in source.ComponentsSnapshot())
            {
                if (c is Transform || c.destroyed) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                map[c] = clone;
                if (c is Behaviour b) ((Behaviour)clone).enabled = b.enabled;
                copy.AttachComponent(clone);
            }
            foreach (Transform child in source.transform.ChildrenSnapshot())
            {
                GameObject childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        internal static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var pair in map.ToList())
            {
                if (pair.Key is GameObject) continue;
                if (pair.Key is Transform src)
                {
                    var dst = (Transform)pair.Value;
                    dst.localPosition = src.localPosition; dst.localRotation = src.localRotation; dst.localScale = src.localScale;
                    if (src is RectTransform r) ((RectTransform)dst).CopyRect(r);
                    continue;
                }
                foreach (FieldInfo f in FieldsToCopy(pair.Key.GetType()))
                    f.SetValue(pair.Value, Copy(f.GetValue(pair.Key), f.FieldType, map, 0));
            }
        }

        static IEnumerable<FieldInfo> FieldsToCopy(Type type)
        {
            if (type.Assembly != SerializedFields.EngineAssembly) return SerializedFields.Fields(type);
            var all = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                if (t.Assembly == SerializedFields.EngineAssembly)
                    all.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !engineState.Contains(f.Name) && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                else all.AddRange(SerializedFields.Fields(t).Where(f => f.DeclaringType == t));
            return all;
        }

        internal static object Copy(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Events.UnityEventBase e: return map == null ? Activator.CreateInstance(value.GetType()) : e.CopyFor(map);
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return value;
            if (t.IsArray || value is IList && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var items = new List<object>();
                foreach (object item in (IEnumerable)value) items.Add(Copy(item, SerializedFields.ElementType(t), map, depth + 1));
                return SerializedFields.MakeCollection(t, items);
            }
            if (t.IsValueType && t.Assembly == SerializedFields.EngineAssembly) return value;
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return value;
            object copy = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);
            foreach (FieldInfo f in SerializedFields.Fields(t)) f.SetValue(copy, Copy(f.GetValue(value), f.FieldType, map, depth + 1));
            return copy;
        }
    }
}
