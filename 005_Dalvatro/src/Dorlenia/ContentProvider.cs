/*
 * Generic contract for something that hands out content of type T and can later free it.
 */
namespace Dorlenia
{
    public interface ContentProvider<T>
    {
        T GetContent();

        void FreeContent();
    }
}
