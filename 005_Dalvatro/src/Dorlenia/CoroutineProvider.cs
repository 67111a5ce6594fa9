namespace Dorlenia
{
    /// <summary>
    /// A job whose result is read through ContentProvider once it has succeeded.
    /// </summary>
    public interface CoroutineProvider<T> : CoroutineInterface, ContentProvider<T>
    {
    }
}
