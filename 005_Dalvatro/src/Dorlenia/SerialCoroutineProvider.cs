/*
 * A serial coroutine that also returns the value of one content provider. GetContent and
 * FreeContent forward to that provider; with none set, GetContent logs a warning and returns the
 * default. FreeMemory frees the children before the content.
 */
using UnityEngine;

namespace Dorlenia
{
    public class SerialCoroutineProvider<T> : SerialCoroutine, CoroutineProvider<T>
    {
        private ContentProvider<T> childProvider;

        public T GetContent()
        {
            if (childProvider == null)
            {
                Debug.LogWarning("missing child content provider<"+typeof(T).Name+"> in " + GetType().Name);
                return default;
            }
            else
            {
                return childProvider.GetContent();
            }
        }

        public void FreeContent()
        {
            if (childProvider != null)
            {
                childProvider.FreeContent();
            }
        }

        public override void FreeMemory()
        {
            base.FreeMemory();
            FreeContent();
        }

        /// <summary>
        /// Registers the provider both as the content source and as a child. A second call logs an
        /// error but still replaces the source, and both children stay in the list.
        /// </summary>
        public void AddChildCoroutineProvider(CoroutineProvider<T> child)
        {
            if (childProvider != null)
            {
                Debug.LogError("SerialCoroutineProvider support only ONE provider child");
            }
            childProvider = child;
            AddChildCoroutine(child);
        }

        public void AddImmediateChildProvider(ContentProvider<T> child)
        {
            if (childProvider != null)
            {
                Debug.LogError("SerialCoroutineProvider support only ONE provider child");
            }
            childProvider = child;
        }
    }
}
