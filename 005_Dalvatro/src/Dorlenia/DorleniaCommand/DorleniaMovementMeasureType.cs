namespace Dorlenia.DorleniaCommand
{
    /// <summary>
    /// Null is 0, so default(DorleniaMovementMeasureType) is Null, not Speed.
    /// </summary>
    public enum DorleniaMovementMeasureType
    {
        Null,
        Speed,
        Time
    }
}
