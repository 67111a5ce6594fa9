/// <summary>
/// Four capture sources; RenderCam is 0 and so the default.
/// </summary>
public enum GameViewCaptureMode
{
    RenderCam,
    MainCam,
    FullScreen,
    Desktop
}
