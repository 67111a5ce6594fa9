/*
 * Internal delegate that turns one untyped input object into a returned object.
 */
namespace LitJson
{
    internal delegate object ImporterFunc(object input);
}
