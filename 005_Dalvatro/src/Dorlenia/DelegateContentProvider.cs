using System;

namespace Dorlenia
{
    /// <summary>
    /// Calls the getter on the first GetContent, when the jobs before it have produced what it
    /// reads, and keeps the result until FreeContent.
    /// </summary>
    public class DelegateContentProvider<T> : ContentProvider<T>
    {
        private Func<T> getter;
        private T content;
        private bool hasContent;

        public DelegateContentProvider(Func<T> getter)
        {
            this.getter = getter;
        }

        public T GetContent()
        {
            if (!hasContent)
            {
                content = getter();
                hasContent = true;
            }
            return content;
        }

        public void FreeContent()
        {
            content = default;
            hasContent = false;
        }
    }
}
