/*
 * Vector data kinds where Null is 0, so an unset value is Null.
 */
namespace Dorlenia.DorleniaCommand
{
    public enum DorleniaVectorDataType
    {
        Null,
        Array,
        Direction
    }
}
