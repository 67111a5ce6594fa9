using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Zallevel.Unity.Vosk.Lib;
using UnityEngine;

namespace Zallevel.Unity.Audio.Stt
{
    /// <summary>
    /// ZallevelSpeechToText transcribes one dictation from the microphone with a Vosk speech model:
    /// the text heard so far is reported as it grows, and the whole text, as final, when the
    /// speaker pauses, which ends the dictation.
    /// </summary>
    public class ZallevelSpeechToText : MonoBehaviour
    {
        [Tooltip("The model folder, under persistentDataPath/models, where ZallevelWakeWord puts it.")]
        public string Language = "it";

        [Tooltip("The source of the microphone input.")]
        public ZallevelVoiceProcessor VoiceProcessor;

        /// <summary>
        /// Triggered when the recognition starts.
        /// </summary>
        public event Action OnRecognitionStart;

        /// <summary>
        /// Triggered when the recognition stops.
        /// </summary>
        public event Action OnRecognitionStop;

        /// <summary>
        /// Triggered when a new status message is available.
        /// </summary>
        public Action<string> OnStatusUpdated;

        /// <summary>
        /// Triggered with the text heard and whether it is final.
        /// </summary>
        public Action<string, bool> OnTranscriptionResult;

        /// <summary>
        /// Made once, on the first start that finds a model folder, and reused by every later
        /// dictation.
        /// </summary>
        private VoskRecognizer _recognizer;
        private bool _running;
        private Task _workTask;
        /// <summary>
        /// Frames pass from OnFrameCaptured to the worker task, and results pass from the worker to
        /// Update on the main thread. The concurrent queues let these sides run apart.
        /// </summary>
        private readonly ConcurrentQueue<short[]> _threadedBufferQueue = new ConcurrentQueue<short[]>();
        private readonly ConcurrentQueue<(string, bool)> _threadedResultQueue = new ConcurrentQueue<(string, bool)>();

        private void Start()
        {
            VoiceProcessor.OnFrameCaptured += OnFrameCaptured;
        }

        public void ToggleRecording()
        {
            if (_running)
            {
                StopRecording();
            }
            else if (!VoiceProcessor.IsRecording)
            {
                ZallevelLogger.Log(LogLevel.Error, "Voice Processor is stopped");
            }
            else
            {
                // A missing model folder leaves the recognizer null and returns before _running is
                // set, so the next toggle tries again.
                if (_recognizer == null)
                {
                    string modelPath = Path.Combine(Application.persistentDataPath, "models", Language);
                    if (!Directory.Exists(modelPath))
                    {
                        OnStatusUpdated?.Invoke("No language model in " + modelPath);
                        return;
                    }
                    // The samples are fed to the recognizer as 16000 Hz audio.
                    _recognizer = new VoskRecognizer(new Model(modelPath), 16000.0f);
                    OnStatusUpdated?.Invoke("Initialized");
                }

                // Drops frames that a stopped worker never read, so a new dictation doesn't start
                // with old audio.
                _threadedBufferQueue.Clear();
                _running = true;
                // Chaining on the previous task means a new worker starts only after the last one
                // has left its loop, so two workers never share the recognizer. Unwrap makes
                // _workTask the async work itself, not the task that started it.
                _workTask = (_workTask ?? Task.CompletedTask).ContinueWith(_ => ThreadedWork(), TaskScheduler.Default).Unwrap();
                OnRecognitionStart?.Invoke();
            }
        }

        public void StopRecording()
        {
            if (_running)
            {
                _running = false;
                OnRecognitionStop?.Invoke();
            }
        }

        private void Update()
        {
            // A final result also ends the recording.
            while (_threadedResultQueue.TryDequeue(out var result))
            {
                OnTranscriptionResult?.Invoke(result.Item1, result.Item2);
                if (result.Item2)
                    StopRecording();
            }
        }

        private void OnFrameCaptured(short[] samples)
        {
            if (_running)
                _threadedBufferQueue.Enqueue(samples);
        }

        private async Task ThreadedWork()
        {
            string partial = "";
            while (_running)
            {
                if (!_threadedBufferQueue.TryDequeue(out short[] samples))
                {
                    await Task.Delay(100);
                }
                else if (_recognizer.AcceptWaveform(samples, samples.Length))
                {
                    // A final result resets the recognizer for the next dictation and ends the
                    // worker. _running stays true until Update takes this result and calls
                    // StopRecording.
                    _threadedResultQueue.Enqueue(((string)JObject.Parse(_recognizer.Result())["text"], true));
                    _recognizer.Reset();
                    return;
                }
                else
                {
                    string text = (string)JObject.Parse(_recognizer.PartialResult())["partial"];
                    // A partial is queued only when it differs from the last one sent.
                    if (text != partial)
                        _threadedResultQueue.Enqueue((partial = text, false));
                }
            }
        }
    }
}
