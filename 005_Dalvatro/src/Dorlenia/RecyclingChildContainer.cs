/*
 * Pools children of one component type under this object. Add reactivates the first inactive child
 * found or instantiates the prefab under this transform, and Free calls the overridable ClearChild
 * hook and then deactivates the child.
 */
using UnityEngine;

namespace Dorlenia
{
    public class RecyclingChildContainer<T> : MonoBehaviour where T : Component
    {
        public T prefab;

        public T  Add()
        {
            foreach(T children in this.GetComponentsInChildren<T>(true))
            {
                if (!children.gameObject.activeSelf)
                {
                    children.gameObject.SetActive(true);
                    return children;
                }
            }

            return Instantiate(prefab, this.transform);
        }

        public void Free(T child)
        {
            ClearChild(child);
            child.gameObject.SetActive(false);
        }

        public void FreeAllChildrens()
        {
            // Without includeInactive only active children are visited, so children already freed
            // are not cleared again.
            foreach (T children in this.GetComponentsInChildren<T>())
            {
                Free(children);
            }
        }

        protected virtual void ClearChild(T child)
        { }
    }
}
