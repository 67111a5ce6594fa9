using UnityEngine;

namespace Dalvatro
{
    /// <summary>
    /// Starts with None, so Model is 1 here but 0 in Dorlenia.DorleniaCommand.ObjectType.
    /// </summary>
    public enum ObjectType
    {
        None,
        Model,
        Prop,
        Panel,
        Browser
    }
}
