/// <summary>
/// Four resize steps; Full is 0 and so the default.
/// </summary>
public enum GameViewResize
{
    Full,
    Half,
    Quarter,
    OneEighth
}
