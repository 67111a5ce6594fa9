namespace Dorlenia.DorleniaCommand
{
    /// <summary>
    /// Position is 0, so an unset DorleniaActionType is Position.
    /// </summary>
    public enum DorleniaActionType
    {
        Position,
        Rotation,
        Selection
    }
}
