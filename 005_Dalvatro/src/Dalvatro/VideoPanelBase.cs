/*
 * Plays a local video file through an AVPro MediaPlayer with play/pause, mute, volume and timeline
 * seeking, and leaves the actual slider widgets to subclasses through abstract hooks. Open
 * resolves the file under the shared or temporary shared path, registers the event handler and
 * opens the media without autoplay. The ReadyToPlay event then starts playback, deferred until the
 * procedure engine is ready when needed, and errors reopen the file a limited number of times.
 * Update refreshes the timeline slider and time label only while playing. Shader floats on the
 * play/pause and volume graphics mirror the state, so Start must have captured those materials
 * before any media becomes ready.
 */
using System.IO;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Helper = RenderHeads.Media.AVProVideo.Helper;
using Dorlenia;

namespace Dalvatro
{
    public abstract class VideoPanelBase : MonoBehaviour
    {
        [SerializeField] protected MediaPlayer mediaPlayer;
        [SerializeField] private CanvasGroup controlPanel;
        public Graphic playVideoGraphic;
        public Graphic volumeGraphic;
        public TMP_Text timeDurationText;

        /// <summary>
        /// _Morph is 0 while playing and 1 while paused, _Mute is 1 when muted, and _Volume carries
        /// the current volume.
        /// </summary>
        private readonly LazyShaderProperty _propMorph = new("_Morph");
        private readonly LazyShaderProperty _propMute = new("_Mute");
        private readonly LazyShaderProperty _propVolume = new("_Volume");

        /// <summary>
        /// The error count is compared against this after each increment. Errors 1 to 4 each reopen
        /// the file and the 5th gives up, so there are at most 5 attempts.
        /// </summary>
        private const int Max_retry_open_video = 5;

        private bool _isPlaying;
        /// <summary>
        /// audioVolume follows the slider, and lastAudioVolume is the value reapplied to each newly
        /// opened media in OnContentReady.
        /// </summary>
        private float audioVolume = 1.0f;
        private float lastAudioVolume = 1.0f;
        private bool muted;
        public string videoName { get; private set; }
        public bool isVideoEnded { get; private set; }

        public bool isPlaying
        {
            get => _isPlaying;
            private set => _isPlaying = value;
        }

        protected TimeRange timelineRange;

        private Material _playPauseMaterial;
        private Material _volumeMaterial;

        protected abstract void UpdateTimelineSliderPosition();

        //Dragging timeline slider
        protected abstract EventTrigger GetTimelineSliderEventTrigger();
        protected abstract float GetTimelineSliderValue();
        protected abstract Transform GetTimelineSliderTransform();

        //Dragging volume slider
        protected abstract EventTrigger GetVolumeSliderEventTrigger();
        protected abstract float GetVolumeSliderValue();

        protected abstract void SetVolumeSliderValue(float value);


        /// <summary>
        /// Set by Open when a ProcedureManager exists and its engine isn't ready yet, so that
        /// playback waits for it.
        /// </summary>
        private bool waitForEngine;
        private int countRetry = 0;

        private void Start()
        {
            CreateTimelineDragEvents();
            CreateVolumeSliderEvents();

            _playPauseMaterial = playVideoGraphic.material;
            _volumeMaterial = volumeGraphic.material;

            SetVolumeSliderValue(audioVolume);
            _volumeMaterial.SetFloat(_propVolume.Id, audioVolume);
            mediaPlayer.AudioMuted = false;
        }

        private void Update()
        {
            // While paused, the slider and label stay frozen; the drag handlers update the label
            // themselves.
            if (!_isPlaying) return;

            timelineRange = GetTimelineRange();

            UpdateTimelineSliderPosition();

            // update time descriptor
            timeDurationText.text = GetTimeDurationString();
        }

        public void Open(string videoToOpen, float playStart = 0)
        {
            // Reopening the same video that has already ended, with a full-length request, does
            // nothing, so a finished clip isn't replayed.
            if (this.videoName == videoToOpen && isVideoEnded && playStart == Show2DVideoCommand.FULL_LENGTH_VIDEO)
                return;

            waitForEngine = false;
            if (SingleAccessPoint<ProcedureManager>.instanceIsValid)
            {
                waitForEngine = !SingleAccessPoint<ProcedureManager>.instance.engine.isReady;
            }

            videoName = videoToOpen;
            isVideoEnded = false;
            // Each new Open starts with a fresh retry budget.
            countRetry = 0;
            gameObject.SetActive(true);
            LoadVideoFile();
        }

        public void Close()
        {
            gameObject.SetActive(false);
            // The listener is removed only when media is open; LoadVideoFile's remove-then-add
            // keeps it from being registered twice.
            if (mediaPlayer.MediaOpened)
            {
                mediaPlayer.Events.RemoveListener(OnMediaPlayerEvent);
                mediaPlayer.CloseMedia();
            }

            isPlaying = false;
        }

        private void LoadVideoFile()
        {
            string contentFullPath;

            // Encrypted content is read from the temporary shared path, and plain content from the
            // shared path.
            if (ConfigurationManager.useEncryption)
                contentFullPath = Path.Combine(GenericSettings<Configuration>.instance.tempSharedPath, videoName);
            else
                contentFullPath = Path.Combine(GenericSettings<Configuration>.instance.sharedPath, videoName);

            mediaPlayer.Events.RemoveListener(OnMediaPlayerEvent);
            mediaPlayer.Events.AddListener(OnMediaPlayerEvent);

            if (File.Exists(contentFullPath))
            {
                MediaPath mediaPath = new(contentFullPath, MediaPathType.AbsolutePathOrURL);
                // Opened without autoplay; playback begins from OnContentReady when the
                // ReadyToPlay event arrives.
                mediaPlayer.OpenMedia(mediaPath, false);
            }
            else
            {
                // A missing file is treated as ended, so GetVideoProgress reports 1 and callers
                // don't wait on it.
                isVideoEnded = true;
                isPlaying = false;
                Debug.LogError("media file not found " + videoName);
            }
        }

        private void OnMediaPlayerEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
        {
            Debug.Log("MOVIE event " + et + " nomefile " + videoName);
            switch (et)
            {
                case MediaPlayerEvent.EventType.ReadyToPlay:
                    OnContentReady();
                    break;
                case MediaPlayerEvent.EventType.Started:
                    isPlaying = true;
                    break;
                case MediaPlayerEvent.EventType.FinishedPlaying:
                    // Passing true pauses and sets the icon to the paused state.
                    TogglePlayPause(true);
                    isVideoEnded = true;
                    break;
                case MediaPlayerEvent.EventType.Error:
                    Debug.Log("ERROR OPEN MEDIA");
                    countRetry++;
                    Debug.Log("RETRY OPEN VIDEO STREAMING " + countRetry);
                    if (countRetry < Max_retry_open_video)
                    {
                        LoadVideoFile();
                    }
                    else
                    {
                        isVideoEnded = true;
                        isPlaying = false;
                        ShowError(errorCode);
                    }

                    break;
                case MediaPlayerEvent.EventType.MetaDataReady:
                case MediaPlayerEvent.EventType.FirstFrameReady:
                case MediaPlayerEvent.EventType.ResolutionChanged:
                    break;
                default:
                    Debug.Log("SharedPanel unhandled event type " + et);
                    break;
            }
        }

        private void ShowError(ErrorCode errorCode)
        {
            string shortMsg = errorCode.ToString();
            Debug.LogError("error " + shortMsg + " playing " + videoName);
        }

        /// <summary>
        /// Unsubscribes itself after playing, so the deferred play fires only once per
        /// subscription.
        /// </summary>
        private void DelayedPlay()
        {
            Play();
            SingleAccessPoint<ProcedureManager>.instance.engine.onReady -= DelayedPlay;
        }

        private void OnContentReady()
        {
            // Engine readiness is checked again because the engine may have become ready while the
            // media was loading.
            if (waitForEngine && !SingleAccessPoint<ProcedureManager>.instance.engine.isReady)
            {
                SingleAccessPoint<ProcedureManager>.instance.engine.onReady += DelayedPlay;
            }
            else
            {
                Play();
            }

            // Mute and the last volume carry over from the previous video to each newly opened
            // one.
            mediaPlayer.AudioMuted = muted;
            mediaPlayer.AudioVolume = lastAudioVolume;

            // When playback is deferred, isPlaying is still false here, so the icon shows paused
            // until DelayedPlay runs.
            _playPauseMaterial.SetFloat(_propMorph.Id, isPlaying ? 0 : 1);
            _volumeMaterial.SetFloat(_propMute.Id, muted ? 1 : 0);
            _volumeMaterial.SetFloat(_propVolume.Id, lastAudioVolume);
        }

        /// <summary>
        /// The argument means "currently playing": true pauses and false plays, and the icon morph
        /// is set to match.
        /// </summary>
        public void TogglePlayPause(bool isPlay)
        {
            if (isPlay)
                Pause();
            else
                Play();

            _playPauseMaterial.SetFloat(_propMorph.Id, !isPlay ? 0 : 1);
        }

        public void TogglePlayPause()
        {
            TogglePlayPause(isPlaying);
        }

        public void Play()
        {
            if (mediaPlayer == null || mediaPlayer.Control == null)
                return;

            mediaPlayer.Play();
            isPlaying = true;
        }

        public void Pause()
        {
            if (mediaPlayer == null || mediaPlayer.Control == null)
                return;

            mediaPlayer.Pause();
            isPlaying = false;
        }

        public void ToggleMuteAudio()
        {
            if (mediaPlayer == null || mediaPlayer.Control == null)
                return;

            muted = !muted;
            mediaPlayer.AudioMuted = muted;

            _volumeMaterial.SetFloat(_propMute.Id, muted ? 1 : 0);
        }

        /// <summary>
        /// Both times are relative to the seekable timeline range, for example "0:30 / 2:00".
        /// </summary>
        public string GetTimeDurationString()
        {
            string currentTime =
                Helper.GetTimeString(mediaPlayer.Control.GetCurrentTime() - timelineRange.startTime, false);
            string durationTime = Helper.GetTimeString(timelineRange.duration, false);

            return $"{currentTime} / {durationTime}";
        }

        /// <summary>
        /// Uses the full media duration instead of the timeline range. It returns 0 while the
        /// duration is still 0 during loading and 1 once the video has ended.
        /// </summary>
        public float GetVideoProgress()
        {
            if (isVideoEnded)
                return 1f;
            
            if (mediaPlayer.MediaOpened)
            {
                double currentTime = mediaPlayer.Control.GetCurrentTime();
                double duration = mediaPlayer.Info.GetDuration();

                if (duration == 0) //Media non finito di caricare
                    return 0f;
                else
                    return Mathf.Clamp01((float)(currentTime / duration));
            }

            return 0;
        }

        private TimeRange GetTimelineRange()
        {
            // Without media info, an empty default range is returned, which makes
            // UpdateTimelineSliderPosition keep the slider at 0.
            if (mediaPlayer.Info == null)
                return new TimeRange();

            return Helper.GetTimelineRange(mediaPlayer.Info.GetDuration(), mediaPlayer.Control.GetSeekableTimes());
        }

        #region Dragging timeline slider

        private void CreateTimelineDragEvents()
        {
            var trigger = GetTimelineSliderEventTrigger();

            if (trigger != null)
            {
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.BeginDrag;
                entry.callback.AddListener((data) => { OnTimeSliderBeginDrag(); });
                trigger.triggers.Add(entry);
                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.Drag;
                entry.callback.AddListener((data) => { OnTimeSliderDrag(); });
                trigger.triggers.Add(entry);
                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.EndDrag;
                entry.callback.AddListener((data) => { OnTimeSliderEndDrag(); });
                trigger.triggers.Add(entry);

                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerEnter;
                entry.callback.AddListener((data) => { OnTimelineBeginHover((PointerEventData)data); });
                trigger.triggers.Add(entry);
                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerExit;
                entry.callback.AddListener((data) => { OnTimelineEndHover((PointerEventData)data); });
                trigger.triggers.Add(entry);
            }
        }

        /// <summary>
        /// Remembers whether playback should resume when the drag ends.
        /// </summary>
        private bool wasPlayingBeforeTimelineDrag;

        private void OnTimeSliderBeginDrag()
        {
            if (mediaPlayer != null && mediaPlayer.Control != null)
            {
                wasPlayingBeforeTimelineDrag = mediaPlayer.Control.IsPlaying();
                if (wasPlayingBeforeTimelineDrag)
                    mediaPlayer.Pause();

                OnTimeSliderDrag();
            }
        }

        private void OnTimeSliderDrag()
        {
            if (mediaPlayer != null && mediaPlayer.Control != null)
            {
                TimeRange timelineRange = GetTimelineRange();
                // For example, start 0, duration 120 s and a slider value of 0.25 seek to 30 s.
                double targetTime = timelineRange.startTime + GetTimelineSliderValue() * timelineRange.duration;
                mediaPlayer.Control.Seek(targetTime);

                // update time descriptor
                timeDurationText.text = GetTimeDurationString();
            }
        }

        private void OnTimeSliderEndDrag()
        {
            if (mediaPlayer != null && mediaPlayer.Control != null)
            {
                if (wasPlayingBeforeTimelineDrag)
                {
                    mediaPlayer.Play();
                    wasPlayingBeforeTimelineDrag = false;
                }

                // update time descriptor
                timeDurationText.text = GetTimeDurationString();
            }
        }

        private void OnTimelineBeginHover(PointerEventData eventData)
        {
            // While hovered, the slider is stretched to 1.5 times its height, but only when the
            // pointer's raycast actually hit an object.
            if (eventData.pointerCurrentRaycast.gameObject != null)
                GetTimelineSliderTransform().localScale = new Vector3(1f, 1.5f, 1f);
        }

        private void OnTimelineEndHover(PointerEventData eventData)
        {
            GetTimelineSliderTransform().localScale = new Vector3(1f, 1f, 1f);
        }

        #endregion

        #region Dragging volume slider

        /// <summary>
        /// PointerDown is also handled, so a single click on the slider changes the volume without
        /// dragging.
        /// </summary>
        private void CreateVolumeSliderEvents()
        {
            var trigger = GetVolumeSliderEventTrigger();
            if (trigger != null)
            {
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.Drag;
                entry.callback.AddListener((data) => { OnVolumeSliderDrag(); });
                trigger.triggers.Add(entry);
                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerDown;
                entry.callback.AddListener((data) => { OnVolumeSliderDrag(); });
                trigger.triggers.Add(entry);
            }
        }

        private void OnVolumeSliderDrag()
        {
            if (mediaPlayer != null && mediaPlayer.Control != null)
            {
                audioVolume = GetVolumeSliderValue();

                ApplyAudioVolume();

                // Changing the volume while muted also unmutes.
                if (muted)
                    ToggleMuteAudio();
            }
        }

        private void ApplyAudioVolume()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.AudioVolume = audioVolume;
                _volumeMaterial.SetFloat(_propVolume.Id, audioVolume);
                // Stored so that the next opened video starts at this volume.
                lastAudioVolume = audioVolume;
            }
        }

        #endregion
    }
}
