/*
 * Object kinds starting with Model at 0; because Panel2D is in the list, Browser is 4, as in
 * Dalvatro.ObjectType.
 */
namespace Dorlenia.DorleniaCommand
{
    public enum ObjectType
    {
        Model,
        Prop,
        Panel,
        Panel2D,
        Browser
    }
}
