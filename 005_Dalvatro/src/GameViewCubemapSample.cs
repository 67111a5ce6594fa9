/// <summary>
/// Values halve from High at 2048 to Minimum at 256; none is 0, so the default value matches no
/// member.
/// </summary>
public enum GameViewCubemapSample
{
    High = 2048,
    Medium = 1024,
    Low = 512,
    Minimum = 256
}
