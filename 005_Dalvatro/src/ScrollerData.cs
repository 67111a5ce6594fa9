/// <summary>
/// Basic data structure that stores the name of an animal.
/// </summary>
public class ScrollerData
{
    /// <summary>
    /// Only field of the record shown by one scroller cell.
    /// </summary>
    public string animalName;
}
