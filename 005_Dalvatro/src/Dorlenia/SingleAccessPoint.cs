using UnityEngine;

namespace Dorlenia
{
    /// <summary>
    /// Scene-wide access point to the one T of the loaded scene: set by its Awake, or found in the
    /// scene (inactive objects included) on first access. Destroyed with its scene, unlike
    /// LazyCreateSingleton it is never created on demand.
    /// </summary>
    public class SingleAccessPoint<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static bool instanceIsValid { get { return _instance != null; } }

        public static T instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>(true);
                    if (_instance == null)
                        Debug.LogError(typeof(T).Name + " not found in scene");
                }
                return _instance;
            }
        }

        /// <summary>
        /// Note: if you override awake call base.Awake() first thing inside your method override
        /// </summary>
        public virtual void Awake()
        {
            _instance = this as T;
        }
    }
}
