/// <summary>
/// Three application types, with viewer2D first, so it is the default value.
/// </summary>
public enum AppTypeEnum
{
    viewer2D,
    dalvatro,
    standalone3df
}
