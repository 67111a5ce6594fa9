using RemoteAssistance;
using UnityEngine;

namespace Dalvatro {
    /// <summary>
    /// Dispositivo virtual de cámara que saca datos de un Encoder
    /// </summary>
    public class ScreenshareVirtualCamera : BaseVideoDevice {

        /// <summary>
        /// Encoder de screenshare que trackea la imagen de cámara.
        /// </summary>
        [SerializeField]
        GameViewEncoder screenshareEncoder;

        protected override string deviceName => "Screenshare virtual camera";

        /// <summary>
        /// Before the first frame is captured there is no texture, so the size falls back to the
        /// encoder's configured resolution.
        /// </summary>
        protected override int width => screenshareEncoder.CapturedTexture ? screenshareEncoder.CapturedTexture.width : (int)screenshareEncoder.Resolution.x;

        protected override int height => screenshareEncoder.CapturedTexture ? screenshareEncoder.CapturedTexture.height : (int)screenshareEncoder.Resolution.y;

        protected override int fps => (int)screenshareEncoder.StreamFPS;

        private void Awake()
        {
            // Disabled until the call starts using this device, so Update never pushes frames
            // while it is idle.
            enabled = false;
        }

        private void Update()
        {
            // CapturedTexture may still be empty after videoInput exists; frames are skipped until
            // the encoder has captured one.
            if (videoInput != null)
            {
                // Texture format
                Texture2D texture = screenshareEncoder.CapturedTexture;
                if (texture == null)
                {
                    return;
                }

                // Frames are converted only when the formats differ, so no extra copy is made when
                // they already match.
                if (texture.format != this.videoInput.Format)
                {
                    texture = FixTextureFormat(texture, videoInput.Format);
                }

                // Update frame on video
                this.videoInput.UpdateFrame(deviceName, texture, 0, true);
            }
        }

        #region BaseVideoDevice methods

        protected override void OnStartUseVideoDevice(CallManager callManager)
        {
            base.OnStartUseVideoDevice(callManager);
            enabled = true;
        }

        public override void StopUseVideoDevice(CallManager callManager)
        {
            base.StopUseVideoDevice(callManager);
            enabled = false;
        }

        #endregion BaseVideoDevice methods
    }
}
