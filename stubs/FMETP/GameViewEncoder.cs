// Stand-in for FMETP STREAM's GameViewEncoder: captures the game view, which the engine stand-in leaves blank, into a texture of the set resolution.
using UnityEngine;

public class GameViewEncoder : MonoBehaviour
{
    public Vector2 Resolution = new Vector2(512, 512);
    public float StreamFPS = 20f;
    public Texture2D CapturedTexture { get; private set; }

    void Update()
    {
        if (CapturedTexture == null || CapturedTexture.width != (int)Resolution.x || CapturedTexture.height != (int)Resolution.y)
            CapturedTexture = new Texture2D((int)Resolution.x, (int)Resolution.y, TextureFormat.RGB24, false);
    }
}
