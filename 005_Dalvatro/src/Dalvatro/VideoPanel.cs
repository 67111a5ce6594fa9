/*
 * Binds the base panel's abstract slider hooks to two Unity UI sliders, one for timeline position
 * in 0..1 and one for volume. Each hook tolerates an unassigned slider by returning null or a
 * default value.
 */
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Helper = RenderHeads.Media.AVProVideo.Helper;

namespace Dalvatro
{
    public class VideoPanel : VideoPanelBase
    {
        public Slider sliderVolume;
        public Slider sliderTime;

        /// <summary>
        /// Maps current time onto 0..1 within the seekable range. For example, start 10 s, duration
        /// 40 s and current 30 s give (30 − 10) / 40 = 0.5; a zero duration leaves the slider at 0.
        /// </summary>
        protected override void UpdateTimelineSliderPosition()
        {
            if (sliderTime != null)
            {
                double currentWrappedTime = 0;
                if (timelineRange.duration > 0)
                    currentWrappedTime =
                        (mediaPlayer.Control.GetCurrentTime() - timelineRange.startTime) / timelineRange.duration;

                sliderTime.value = Mathf.Clamp01((float)currentWrappedTime);
            }
        }
        
        protected override EventTrigger GetTimelineSliderEventTrigger()
        {
            // A null trigger makes the base skip registering drag and hover handlers.
            if (sliderTime == null) return null;

            return sliderTime.GetComponent<EventTrigger>();
        }

        protected override float GetTimelineSliderValue()
        {
            if (sliderTime == null) return 0;
            return sliderTime.value;
        }

        protected override Transform GetTimelineSliderTransform()
        {
            if (sliderTime == null) return null;

            return sliderTime.transform;
        }
        
        protected override EventTrigger GetVolumeSliderEventTrigger()
        {
            if (sliderVolume == null) return null;

            return sliderVolume.GetComponent<EventTrigger>();
        }
        
        protected override float GetVolumeSliderValue()
        {
            // Without a volume slider, full volume 1 is reported, which matches the base's initial
            // audioVolume.
            if (sliderVolume == null) return 1;
            return sliderVolume.value;
        }

        protected override void SetVolumeSliderValue(float value)
        {
            if (sliderVolume != null) sliderVolume.value = value;
        }
    }
}
