// Stand-in for the Unity engine's ScriptableObject: CreateInstance sends Awake and OnEnable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        static readonly List<WeakReference<ScriptableObject>> live = new List<WeakReference<ScriptableObject>>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(string className) =>
            CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null));

        public static ScriptableObject CreateInstance(Type type) => Create(type, null);

        /// <summary>Creates the instance, lets fill set its serialized fields, then sends Awake and OnEnable.</summary>
        internal static ScriptableObject Create(Type type, Action<ScriptableObject> fill)
        {
            if (type == null || type.IsAbstract) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            fill?.Invoke(so);
            lock (live) live.Add(new WeakReference<ScriptableObject>(so));
            Send(so, "Awake");
            Send(so, "OnEnable");
            return so;
        }

        internal static ScriptableObject Clone(ScriptableObject original) =>
            Create(original.GetType(), so => { JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(original), so); so.name = original.name + "(Clone)"; });

        internal static IEnumerable<ScriptableObject> Live()
        {
            lock (live)
            {
                live.RemoveAll(w => !w.TryGetTarget(out ScriptableObject s) || s.destroyed);
                return live.Select(w => { w.TryGetTarget(out ScriptableObject s); return s; }).ToList();
            }
        }

        static void Send(ScriptableObject so, string message)
        {
            var m = so.GetType().GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null) return;
            try { m.Invoke(so, null); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException, so); }
        }

        public void SetDirty() { }
    }
}
