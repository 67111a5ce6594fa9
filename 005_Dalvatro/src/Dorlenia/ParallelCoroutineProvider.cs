/*
 * A parallel coroutine that also exposes the value of one content provider. The provider is either
 * added as a child, so it runs with the others, or attached without running. GetContent and
 * FreeContent forward to it, and FreeMemory frees the children and then the content.
 */
namespace Dorlenia
{
    public class ParallelCoroutineProvider<T> : ParallelCoroutine, CoroutineProvider<T>
    {
        private ContentProvider<T> childProvider;

        public ParallelCoroutineProvider(int maxParallelExecution = 0)
            : base(maxParallelExecution)
        {
        }

        public void AddChildCoroutineProvider(CoroutineProvider<T> child)
        {
            if (childProvider != null)
            {
                // A second provider only logs an error; it still replaces the first one.
                UnityEngine.Debug.LogError("ParallelCoroutineProvider support only ONE provider child");
            }
            childProvider = child;
            AddChildCoroutine(child);
        }

        /// <summary>
        /// The provider is not added to the child list, so GetContent reads whatever value it holds
        /// at that moment.
        /// </summary>
        public void AddImmediateChildProvider(ContentProvider<T> child)
        {
            if (childProvider != null)
            {
                UnityEngine.Debug.LogError("ParallelCoroutineProvider support only ONE provider child");
            }
            childProvider = child;
        }

        public T GetContent()
        {
            if (childProvider == null)
            {
                UnityEngine.Debug.LogError("missing child content provider");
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
    }
}
