/*
 * Three task kinds, binary, curve and live; binary is the default.
 */
namespace Dorlenia.DorleniaCommand
{
    public enum TaskType
    {
        binary,
        curve,
        live
    }
}
