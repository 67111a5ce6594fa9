// Stand-in for AVPro Video's MediaPlayer: reads an MP4/MOV file's length and picture size, shows and sounds nothing, and runs its clock to the end.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType { AbsolutePathOrURL = 0 }
    public enum ErrorCode { None = 0, LoadFailed = 100, DecodeFailed = 200 }

    public struct TimeRange
    {
        public double startTime;
        public double duration;
        public TimeRange(double startTime, double duration) { this.startTime = startTime; this.duration = duration; }
    }

    public class MediaPath
    {
        public readonly string Path;
        public readonly MediaPathType PathType;
        public MediaPath(string path, MediaPathType pathType) { Path = path; PathType = pathType; }
    }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Error, ResolutionChanged }
    }

    public class LazyShaderProperty
    {
        readonly string name;
        int? id;
        public LazyShaderProperty(string name) { this.name = name; }
        public int Id => id ??= Shader.PropertyToID(name);
    }

    public static class Helper
    {
        public static string GetTimeString(double seconds, bool showMilliseconds = false)
        {
            TimeSpan t = TimeSpan.FromSeconds(Math.Max(0, seconds));
            string s = t.TotalHours >= 1 ? $"{(int)t.TotalHours}:{t:mm\\:ss}" : $"{t:mm\\:ss}";
            return showMilliseconds ? $"{s}.{t:fff}" : s;
        }

        public static TimeRange GetTimelineRange(double duration, TimeRange seekable) =>
            seekable.duration > 0 ? seekable : new TimeRange(0, duration);
    }

    /// <summary>The platform player behind MediaPlayer.Control and .Info: the media's facts and its clock.</summary>
    public sealed class BaseMediaPlayer
    {
        double duration, time;
        int width, height;
        bool playing;

        public double GetDuration() => duration;
        public bool HasVideo() => width > 0 && height > 0;
        public int GetVideoWidth() => width;
        public int GetVideoHeight() => height;
        public double GetCurrentTime() => time;
        public TimeRange GetSeekableTimes() => new TimeRange(0, duration);
        public bool IsPlaying() => playing;
        /// <summary>
        /// This stub only stores AudioMuted and AudioVolume; nothing plays, unlike AVPro Video,
        /// which applies them.
        /// </summary>
        public void Seek(double seconds) => time = Math.Clamp(seconds, 0, duration);

        internal bool Play()
        {
            if (duration <= 0) return false;
            if (time >= duration) time = 0;
            return playing = true;
        }

        internal void Pause() => playing = false;

        /// <summary>Moves the clock on while playing; true when it reaches the end.</summary>
        internal bool Advance(double seconds)
        {
            if (!playing) return false;
            time = Math.Min(time + seconds, duration);
            if (time < duration) return false;
            playing = false;
            return true;
        }

        internal ErrorCode Load(string path)
        {
            duration = time = 0;
            width = height = 0;
            playing = false;
            // This stub only reads local files, so a URL fails with LoadFailed here. AVPro Video
            // streams URLs.
            if (!File.Exists(path)) return ErrorCode.LoadFailed;
            // This stub only parses MP4/MOV boxes, so other formats that AVPro Video can decode
            // give DecodeFailed here.
            try { using (FileStream s = File.OpenRead(path)) ReadBoxes(s, s.Length); }
            catch (Exception) { return ErrorCode.DecodeFailed; }
            return duration > 0 ? ErrorCode.None : ErrorCode.DecodeFailed;
        }

        /// <summary>Walks the ISO media file's boxes: the length from moov/mvhd, the picture size from the first trak/tkhd that has one.</summary>
        void ReadBoxes(Stream s, long end)
        {
            byte[] head = new byte[8];
            while (s.Position + 8 <= end)
            {
                long start = s.Position;
                s.ReadExactly(head);
                long size = BinaryPrimitives.ReadUInt32BigEndian(head);
                string type = Encoding.ASCII.GetString(head, 4, 4);
                if (size == 1) { s.ReadExactly(head); size = (long)BinaryPrimitives.ReadUInt64BigEndian(head); }
                else if (size == 0) size = end - start;
                if (size < 8 || start + size > end) return;
                if (type == "moov" || type == "trak") ReadBoxes(s, start + size);
                else if (type == "mvhd" || type == "tkhd")
                {
                    byte[] b = new byte[start + size - s.Position];
                    s.ReadExactly(b);
                    bool v1 = b[0] == 1;
                    if (type == "mvhd")
                    {
                        uint scale = BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(v1 ? 20 : 12));
                        ulong length = v1 ? BinaryPrimitives.ReadUInt64BigEndian(b.AsSpan(24)) : BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(16));
                        if (scale > 0) duration = (double)length / scale;
                    }
                    else if (width == 0)
                    {
                        int at = v1 ? 88 : 76;
                        width = (int)(BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(at)) >> 16);
                        height = (int)(BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(at + 4)) >> 16);
                    }
                }
                s.Position = start + size;
            }
        }
    }

    public class MediaPlayer : MonoBehaviour
    {
        readonly MediaPlayerEvent events = new MediaPlayerEvent();
        readonly BaseMediaPlayer player = new BaseMediaPlayer();
        Action opened;
        bool started;

        public MediaPlayerEvent Events => events;
        public BaseMediaPlayer Control => player;
        public BaseMediaPlayer Info => player;
        public bool MediaOpened { get; private set; }
        public bool AudioMuted { get; set; }
        public float AudioVolume { get; set; } = 1f;

        /// <summary>Opens the file at once; its events (or Error) come with the player's next update, as from a decoder.</summary>
        public bool OpenMedia(MediaPath path, bool autoPlay = true)
        {
            CloseMedia();
            MediaOpened = true;
            ErrorCode error = player.Load(path.Path);
            opened = () =>
            {
                if (error != ErrorCode.None) { Raise(MediaPlayerEvent.EventType.Error, error); return; }
                Raise(MediaPlayerEvent.EventType.MetaDataReady);
                Raise(MediaPlayerEvent.EventType.ReadyToPlay);
                Raise(MediaPlayerEvent.EventType.FirstFrameReady);
                if (autoPlay) Play();
            };
            return true;
        }

        public void Play()
        {
            if (!player.Play() || started) return;
            started = true;
            Raise(MediaPlayerEvent.EventType.Started);
        }

        public void Pause() => player.Pause();
        public void Stop() => player.Pause();

        public void CloseMedia()
        {
            opened = null;
            started = false;
            MediaOpened = false;
            player.Load(null);
        }

        void Update()
        {
            Action events = opened;
            opened = null;
            events?.Invoke();
            if (player.Advance(Time.deltaTime)) Raise(MediaPlayerEvent.EventType.FinishedPlaying);
        }

        void Raise(MediaPlayerEvent.EventType type, ErrorCode error = ErrorCode.None) => events.Invoke(this, type, error);
    }
}
