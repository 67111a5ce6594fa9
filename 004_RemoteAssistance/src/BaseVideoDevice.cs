/*
 * Makes a named video device the call's video source and later restores the previous one.
 * StartUseVideoDevice fetches the factory's VideoInput and, if that is null, logs and returns
 * without changing the call. Otherwise the current device name and video flag are saved, the
 * device is registered with its width, height and fps, the call's media config is pointed at it
 * and ApplyChanges is called. StopUseVideoDevice removes the device and writes the saved values
 * back, so it should follow a successful start.
 */
using Byn.Awrtc.Unity;
using UnityEngine;

namespace RemoteAssistance
{
    public abstract class BaseVideoDevice : MonoBehaviour
    {
        protected UnityVideoInput videoInput = null;
        protected abstract string deviceName { get; }
        protected abstract int width { get; }
        protected abstract int height { get; }
        protected abstract int fps { get; }

        protected string previousVideoDeviceName = null;
        protected bool previousIsVideoOn;

        public virtual void StartUseVideoDevice(CallManager callManager)
        {
            videoInput = UnityCallFactory.Instance.VideoInput;
            if(videoInput == null)
            {
                Debug.LogError("VideoInput returned null. This platform might not support video input or an error stopped the init process.", this.gameObject);
                return;
            }

            OnStartUseVideoDevice(callManager);
        }

        protected virtual void OnStartUseVideoDevice(CallManager callManager)
        {
            // Saved before being overwritten below so Stop can restore them.
            previousVideoDeviceName = callManager.MediaConfigInUse.VideoDeviceName;
            previousIsVideoOn = callManager.MediaConfigInUse.Video;

            videoInput.AddDevice(deviceName, width, height, fps);
            callManager.MediaConfigInUse.VideoDeviceName = deviceName;
            callManager.MediaConfigInUse.Video = true;
            callManager.ApplyChanges();
        }

        public virtual void StopUseVideoDevice(CallManager callManager)
        {
            if(videoInput != null)
                videoInput.RemoveDevice(deviceName);

            // Without a successful start these keep their initial null and false, so Stop clears
            // the device name and turns video off.
            callManager.MediaConfigInUse.VideoDeviceName = previousVideoDeviceName;
            callManager.MediaConfigInUse.Video = previousIsVideoOn;

            callManager.ApplyChanges();
        }

        protected Texture2D FixTextureFormat(Texture2D previous, TextureFormat format)
        {
            // Pixels are copied into a new texture of the requested format without mipmaps, and
            // Apply pushes them to the GPU; the previous texture is left as it is.
            Texture2D result = new Texture2D(previous.width, previous.height, format, false);
            result.SetPixels32(previous.GetPixels32());
            result.Apply();
            return result;
        }
    }
}
