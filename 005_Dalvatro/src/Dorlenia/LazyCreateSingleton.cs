/*
 * Gives a MonoBehaviour type a single global instance that is created on demand. Reading instance
 * when none exists builds an unsaved GameObject and adds T; that component's Awake, which Unity
 * runs inside AddComponent, registers it as the instance and marks it DontDestroyOnLoad. Later
 * copies destroy themselves in Awake, and destroying the registered one clears it and sets
 * quitting.
 */
using UnityEngine;
using Dorlenia.ExtendGameObjects;

namespace Dorlenia
{
    public class LazyCreateSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// Decides whether a duplicate removes its whole GameObject or only this component.
        /// </summary>
        public bool destroyGameobject = false;

        private static T _instance = null;
        private static bool _quitting = false;

        public static bool quitting { get { return _quitting; } }

        private static object instanceLock = new object();

        public static T instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (_instance == null)
                    {
                        GameObject newManagerObj = new GameObject();
                        newManagerObj.hideFlags = HideFlags.DontSave;
                        T manager = newManagerObj.AddComponent<T>();

                        newManagerObj.name = manager.GetType().Name;
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Note: if you override awake is HIGHLY raccomended to call base.Awake() first thing inside your method override
        /// </summary>
        public virtual void Awake()
        {
            // enforcing singleton
            if (_instance != null)
            {
                if (destroyGameobject)
                {
                    Destroy(gameObject);
                    return;
                }
                else
                {
                    Destroy(this);
                    return;
                } 
            }

            _instance = GetComponent<T>();

            if (_instance == null)
            {
                Debug.LogError("LazySingleton<" + typeof(T).Name + ">, Instance null in Awake");
                return;
            }

            // The error is only logged; registration and DontDestroyOnLoad still go ahead.
            if (transform.parent != null)
            {
                Debug.LogError("Impossible to make " + _instance.GetType().Name + " a LazySingleton because it has parents, hierarchy= " + 
                    transform.GetParentHierarchy(true));
            }
            DontDestroyOnLoad(_instance);
        }



        private void OnDestroy()
        {
            // Only the registered instance clears the static, so destroyed duplicates leave it in
            // place; after this, reading instance creates a new object.
            if (_instance == GetComponent<T>())
            {
                _quitting = true;
                _instance = null;
            }
        }

    }
}
