// Stand-in for the Unity engine's GameObject: components, activation, hierarchy lookups and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;
        internal Scene sceneValue;
        internal bool isAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            AttachTransform(rect ? new RectTransform() : new Transform());
            if (EngineLoop.buildingAsset == 0) SceneManager.Adopt(this);
            else isAsset = true;
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            AttachTransform(new Transform());
            if (!asset) SceneManager.Adopt(this);
        }

        void AttachTransform(Transform t)
        {
            t.gameObjectValue = this;
            components.Insert(0, t);
            transform = t;
        }

        internal void ReplaceTransform(RectTransform rect)
        {
            Transform old = transform;
            rect.gameObjectValue = this;
            rect.CopyFrom(old);
            components[components.IndexOf(old)] = rect;
            transform = rect;
            old.destroyed = true;
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public Scene scene => transform.root.gameObject.sceneValue;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        [Obsolete] public bool active { get => activeSelf; set => SetActive(value); }

        public bool CompareTag(string tag) => this.tag == tag;

        internal List<Component> ComponentsSnapshot() => new List<Component>(components);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            bool isActive = activeInHierarchy;
            if (wasActive == isActive) return;
            if (isActive) EngineLoop.Activate(this);
            else EngineLoop.Deactivate(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(RectTransform).IsAssignableFrom(componentType))
            {
                if (!(transform is RectTransform)) ReplaceTransform(new RectTransform());
                return transform;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return null;
            foreach (RequireComponent req in componentType.GetCustomAttributes<RequireComponent>(true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var component = (Component)Activator.CreateInstance(componentType, true);
            if (component is MeshCollider collider) collider.sharedMesh = GetComponent<MeshFilter>()?.sharedMesh; // as the engine does on adding one
            AttachComponent(component);
            return component;
        }

        internal void AttachComponent(Component component)
        {
            component.gameObjectValue = this;
            components.Add(component);
            if (!isAsset && activeInHierarchy) EngineLoop.Awaken(component);
        }

        internal void DetachComponent(Component component) => components.Remove(component);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => ComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => ComponentsInChildren(type, includeInactive).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive) => ComponentsInParent(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => ComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => ComponentsInParent(type, includeInactive).ToArray();

        internal IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in GetComponents(type)) yield return c;
            foreach (Transform child in transform.ChildrenSnapshot())
                foreach (Component c in child.gameObject.ComponentsInChildren(type, includeInactive))
                    yield return c;
        }

        IEnumerable<Component> ComponentsInParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.GetComponents(type)) yield return c;
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in ComponentsSnapshot())
                if (c is MonoBehaviour mb && !c.destroyed) received |= EngineLoop.Message(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored, so nothing is logged when no object receives the
            // message. Unity logs an error in that case under RequireReceiver.
            for (Transform t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored here as well, so a message with no receiver logs no
            // error. Unity logs one under RequireReceiver.
            foreach (Component c in ComponentsInChildren(typeof(MonoBehaviour), false).ToList())
                EngineLoop.Message((MonoBehaviour)c, methodName, parameter);
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in EngineLoop.SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]))
                {
                    Transform found = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return EngineLoop.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => EngineLoop.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.ChildrenSnapshot()) child.gameObject.DestroyNow();
            if (!isAsset && activeInHierarchy) EngineLoop.Deactivate(this);
            foreach (Component c in ComponentsSnapshot())
            {
                if (c is MonoBehaviour mb && !isAsset && mb.awoken) EngineLoop.Message(mb, "OnDestroy", null);
                c.destroyed = true;
            }
            transform.SetParent(null, false);
            destroyed = true;
            SceneManager.Forget(this);
        }
    }

}
