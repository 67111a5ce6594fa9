/*
 * Typed delegate that writes a value of type T through a JsonWriter.
 */
namespace LitJson
{
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
}
