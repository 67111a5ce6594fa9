namespace Dorlenia
{
    /// <summary>
    /// Hands on a value known when it is built.
    /// </summary>
    public class BasicContentProvider<T> : ContentProvider<T>
    {
        private T content;

        public BasicContentProvider(T content = default)
        {
            this.content = content;
        }

        public T GetContent()
        {
            return content;
        }

        public void FreeContent()
        {
            content = default;
        }
    }
}
