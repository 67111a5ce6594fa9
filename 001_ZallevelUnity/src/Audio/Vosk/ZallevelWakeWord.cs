/*
 * Detects a spoken wake phrase (a wake word followed by a name) with a Vosk model and reports the
 * matched name. The model comes from a per-language zip download or from the bundled
 * StreamingAssets models.zip, and is unpacked under persistentDataPath/models/<Language>. Start
 * subscribes to the voice processor. The first ToggleRecording call runs the DoRun coroutine,
 * which loads the model and calls ToggleRecording again to start the worker. Captured frames go
 * through a concurrent queue to a thread-pool worker that feeds Vosk. Matched names come back
 * through a second queue that Update drains on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;
using Zallevel.Unity.Vosk.Lib;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System.IO.Compression;
using Debug = UnityEngine.Debug;

namespace Zallevel.Unity.Audio.Vosk
{
    /// <summary>
    /// ZallevelWakeWord listens to the microphone input and detects wake phrases
    /// made of a wake word followed by a name, using a Vosk speech model.
    /// </summary>
    public class ZallevelWakeWord : MonoBehaviour
    {
        /// <summary>
        /// Used as the subfolder name under persistentDataPath/models and as the zip file name when
        /// downloading; Run can overwrite it.
        /// </summary>
        [Tooltip("Location of the model, relative to the Streaming Assets folder.")]
        public string Language = "it";
        
        [Tooltip("The source of the microphone input.")]
        public ZallevelVoiceProcessor VoiceProcessor;
        
        [Tooltip("The names that will be detected.")]
        public List<string> Names = new List<string>() { "Bot" };

        [Tooltip("The wake words that will be detected.")]
        public List<string> WakeWords = new List<string>() { "Ok", "Ciao" };
        
        [Tooltip("Download models from internet.")]
        public bool DownloadModels = true;
        
        [Tooltip("Intenet models url.")]
        public string ModelsUri = "https://models.example/download/vosk/";

        /// <summary>
        /// _phrases and _names are parallel lists: _phrases[i] is a lowercase "wakeword name"
        /// phrase and _names[i] is the name reported for it. Both stay null until UpdateGrammar
        /// builds them.
        /// </summary>
        private List<string> _phrases = null;
        private List<string> _names = null;
        private readonly List<short> _buffer = new List<short>();
        /// <summary>
        /// A JSON array of allowed words passed to Vosk; an empty string means an unrestricted
        /// recognizer.
        /// </summary>
        private string _grammar = "";

        private static readonly global::Unity.Profiling.ProfilerMarker voskRecognizerCreateMarker =
            new global::Unity.Profiling.ProfilerMarker("ZallevelWakeWord.Create");
        private static readonly global::Unity.Profiling.ProfilerMarker voskRecognizerReadMarker =
            new global::Unity.Profiling.ProfilerMarker("ZallevelWakeWord.AcceptWaveform");

        private Model _model;
        private VoskRecognizer _recognizer;
        /// <summary>
        /// The recognizer is built only once, on the first worker run, so edits to WakeWords or
        /// Names after that have no effect on recognition.
        /// </summary>
        private bool _recognizerReady;

        /// <summary>
        /// Pausing only drops incoming frames; the worker loop keeps polling.
        /// </summary>
        private bool _paused = false;

        /// <summary>
        /// Triggered when the recognition stops.
        /// </summary>
        public event System.Action OnRecognitionStop;

        /// <summary>
        /// Triggered when a new status message is available.
        /// </summary>
        public Action<string> OnStatusUpdated;

        /// <summary>
        /// Triggered when the recognition starts.
        /// </summary>
        public event Action OnRecognitionStart;

        /// <summary>
        /// Triggered when a new transcription is available.
        /// </summary>
        public Action<string> OnTranscriptionResult;

        /// <summary>
        /// Filled from the voice processor callback and drained by the worker task.
        /// </summary>
        private readonly ConcurrentQueue<short[]> _threadedBufferQueue = new ConcurrentQueue<short[]>();
        /// <summary>
        /// Filled by the worker thread and drained in Update, so OnTranscriptionResult handlers run
        /// on the Unity main thread.
        /// </summary>
        private readonly ConcurrentQueue<string> _threadedResultQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// _isInitializing and _didInit guard Run against overlapping or repeated loads; _running
        /// controls the worker loop; _workTask chains successive worker runs.
        /// </summary>
        private bool _isInitializing;
        private bool _didInit;
        private bool _running;
        private Task _workTask;

        private void Start()
        {
            VoiceProcessor.OnFrameCaptured += VoiceProcessorOnOnFrameCaptured;
        }

        /// <summary>
        /// Optional arguments override Language (through modelPath) and WakeWords before loading.
        /// The call only logs an error if a load is in progress or has already finished.
        /// </summary>
        private void Run(List<string> wakeWords = null, string modelPath = null)
        {
            if (_isInitializing)
            {
                ZallevelLogger.Log(LogLevel.Error, "Initializing in progress!");
            }
            else if (_didInit)
            {
                ZallevelLogger.Log(LogLevel.Error, "Vosk has already been initialized!");
            }
            else
            {
                if (!string.IsNullOrEmpty(modelPath))
                {
                    Language = modelPath;
                }

                if (wakeWords != null)
                {
                    WakeWords = wakeWords;
                }

                StartCoroutine(DoRun());
            }
        }

        private IEnumerator DoRun()
        {
            ZallevelLogger.Log(LogLevel.Information, "Start Vosk");

            _isInitializing = true;
            // Defers the rest of the load by one frame.
            yield return null;
            
            // Downloads the per-language zip when downloading is enabled and a base URI is set;
            // otherwise extracts the bundled archive.
            if (DownloadModels && !string.IsNullOrEmpty(ModelsUri))
            {
                yield return Download(Language);
            }
            else
            {
                yield return Decompress();
            }

            // Both branches are expected to leave a folder such as persistentDataPath/models/it
            // when Language is "it".
            var modelPath = Path.Combine(Path.Combine(Application.persistentDataPath, "models"), Language);
            if (Directory.Exists(modelPath))
            {
                OnStatusUpdated?.Invoke("Loading Model from: " + modelPath);
                _model = new Model(modelPath);
                yield return null;
                OnStatusUpdated?.Invoke("Initialized");
                _isInitializing = false;
                _didInit = true;
                // _didInit is now true and _running false, so this call starts the worker, unless
                // the voice processor is not recording, in which case it only logs an error.
                ToggleRecording();
            }
            else
            {
                ZallevelLogger.Log(LogLevel.Warning, "Not language model folder present, failed to start");
                // _didInit stays false, so a later ToggleRecording attempts the whole load again.
                _isInitializing = false;
            }
        }

        /// <summary>
        /// Builds the cross product of wake words and names. For example, WakeWords {"Ok","Ciao"}
        /// and Names {"Bot"} give phrases "ok bot" and "ciao bot", names "Bot" and "Bot", and the
        /// grammar ["ok", "ciao", "bot", "[unk]"].
        /// </summary>
        private void UpdateGrammar()
        {
            // The phrase lists are left untouched here, so if they were never built they stay null
            // and the worker never reports a name.
            if (WakeWords.Count == 0)
            {
                _grammar = "";
            }
            else
            {
                _phrases = new List<string>();
                _names = new List<string>();
                foreach (var ww in WakeWords)
                {
                    foreach (var name in Names)
                    {
                        // Lowercased to match Vosk output; the original-case name is kept for the
                        // result event.
                        _phrases.Add((ww + " " + name).ToLower());
                        _names.Add(name);
                    }
                }

                var words = new StringBuilder();
                foreach (var ww in WakeWords)
                {
                    // Quotes are stripped so a word cannot break the JSON string. Each entry ends
                    // with ", " and the final "[unk]" closes the list.
                    words.Append("\"" + ww.ToLower().Replace("\"", "") + "\", ");
                }

                foreach (var name in Names)
                {
                    words.Append("\"" + name.ToLower().Replace("\"", "") + "\", ");
                }

                _grammar = "[" + words.ToString() + "\"[unk]\"]";
            }
        }

        /// <summary>
        /// Three cases: the processor is not recording (error only), the model is not loaded yet
        /// (start loading), or toggle the worker on or off.
        /// </summary>
        public void ToggleRecording()
        {
            if (!VoiceProcessor.IsRecording)
            {
                ZallevelLogger.Log(LogLevel.Error, "Voice Processor is stopped");
            }
            else if (!_didInit)
            {
                ZallevelLogger.Log(LogLevel.Warning, "Not init, run");
                Run();
            }
            else
            {
                ZallevelLogger.Log(LogLevel.Information, "Toogle Recording");
                if (!_running)
                {
                    ZallevelLogger.Log(LogLevel.Information, "Start Recording");
                    _running = true;
#pragma warning disable CS4014
                    // Chaining onto the previous task means a new ThreadedWork starts only after
                    // the earlier one has returned. The default scheduler puts it on the thread
                    // pool, and Unwrap makes _workTask track the whole async method.
                    _workTask = (_workTask ?? Task.CompletedTask).ContinueWith(_ => ThreadedWork(), TaskScheduler.Default).Unwrap();
#pragma warning restore CS4014
                    OnRecognitionStart?.Invoke();
                }
                else
                {
                    ZallevelLogger.Log(LogLevel.Information, "Stop Recording");
                    // The worker exits at its next loop check; frames already queued remain and
                    // are processed on the next start.
                    _running = false;
                    OnRecognitionStop?.Invoke();
                }
            }
        }
        
        /// <summary>
        /// The same as the stop branch of ToggleRecording, but without the recording check, and it
        /// does nothing when not running.
        /// </summary>
        public void StopRecording()
        {
            if (_running)
            {
                ZallevelLogger.Log(LogLevel.Information, "Stop Recording");
                _running = false;
                OnRecognitionStop?.Invoke();
            }
        }
        
        /// <summary>
        /// Pauses the recording recognition process.
        /// </summary>
        public void Pause()
        {
            // Pause and Resume only act while running, and stopping does not clear _paused, so a
            // pause carries over into the next start.
            if (_running)
                _paused = true;
        }
        
        /// <summary>
        /// Resumes the paused recording recognition process.
        /// Only has an effect if the recording is already in progress.
        /// </summary>
        public void Resume()
        {
            if (_running)
                _paused = false;
        }

        private void Update()
        {
            // At most one result is raised per frame.
            if (_threadedResultQueue.TryDequeue(out string voiceResult))
            {
                OnTranscriptionResult?.Invoke(voiceResult);
            }
        }

        private void VoiceProcessorOnOnFrameCaptured(short[] samples)
        {
            // Frames arriving while stopped or paused are discarded.
            if (_running && !_paused)
                _threadedBufferQueue.Enqueue(samples);
        }

        private async Task ThreadedWork()
        {
            if (!_recognizerReady)
            {
                UpdateGrammar();

                if (string.IsNullOrEmpty(_grammar))
                {
                    // The sample rate is fixed at 16 kHz, so captured frames must be 16 kHz mono.
                    _recognizer = new VoskRecognizer(_model, 16000.0f);
                }
                else
                {
                    _recognizer = new VoskRecognizer(_model, 16000.0f, _grammar);
                }

                // With one alternative, the result JSON carries an alternatives array whose first
                // entry is the best guess.
                _recognizer.SetMaxAlternatives(1);
                _recognizerReady = true;
                ZallevelLogger.Log(LogLevel.Information, "Recognizer ready");
            }

            while (_running)
            {
                if (_threadedBufferQueue.TryDequeue(out short[] samples))
                {
                    // AcceptWaveform returns true when Vosk detects the end of an utterance, and
                    // only then is the final result read.
                    if (_recognizer.AcceptWaveform(samples, samples.Length) == true)
                    {
                        string result = _recognizer.FinalResult();

                        ZallevelLogger.Log(LogLevel.Information, result);
                        VoskResult res = VoskResult.fromJson(result);

                        VoskResultAlternative alt = res.alternatives[0];
                        if (alt.text.Length > 0)
                        {
                            // For example, "[unk] ok bot" becomes "ok bot".
                            alt.text = alt.text.Replace("[unk]", "").Trim();
                        }

                        if (alt.text.Length > 0)
                        {
                            _recognizer.Reset();

                            if (alt.text.Length > 0)
                            {
                                if (_phrases != null)
                                {
                                    for (int i = 0; i < _phrases.Count; i++)
                                    {
                                        // Exact string match with the first hit winning: "ok bot"
                                        // reports "Bot", while "bot" alone or "ok ok bot" reports
                                        // nothing.
                                        if (_phrases[i] == alt.text)
                                        {
                                            ZallevelLogger.Log(LogLevel.Information, "Recognized: " + _phrases[i]);
                                            _threadedResultQueue.Enqueue(_names[i]);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An empty queue is polled every 100 ms, which is also how the loop notices
                    // that _running was cleared.
                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// Skipped when persistentDataPath/models/&lt;language&gt; exists. Otherwise it fetches
        /// ModelsUri + language + ".zip" to persistentDataPath and extracts it there, so the
        /// archive must contain the models/&lt;language&gt; folder.
        /// </summary>
        private IEnumerator Download(string language)
        {
            string decompressedModelPath = Path.Combine(Application.persistentDataPath, "models");
            if (Directory.Exists(Path.Combine(decompressedModelPath, language)))
            {
                OnStatusUpdated?.Invoke("Using existing decompressed model.");
                ZallevelLogger.Log(LogLevel.Information, decompressedModelPath);
            }
            else
            {
                string url = ModelsUri + language + ".zip";
                string modelPath = Path.Combine(Application.persistentDataPath, language + ".zip");
                    
                OnStatusUpdated?.Invoke("Download model...");
                    
                using (UnityWebRequest www = UnityWebRequest.Get(url))
                {
                    www.downloadHandler = new DownloadHandlerFile(modelPath);
                    yield return www.SendWebRequest();

                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        ZallevelLogger.Log(LogLevel.Error, "Error loading model file: " + url);
                        ZallevelLogger.Log(LogLevel.Error, www.error);
                        // DoRun then finds no model folder and logs its warning.
                        yield break;
                    }
                }
                    
                OnStatusUpdated?.Invoke("Decompressing model...");
                ZipFile.ExtractToDirectory(modelPath, Application.persistentDataPath);
                    
                OnStatusUpdated?.Invoke("Decompressing complete!");
                yield return new WaitForSeconds(1.0f);
            }
        }
        
        /// <summary>
        /// Checks only that the models folder exists, not the language subfolder, so once any
        /// extraction has happened the bundled archive is never read again.
        /// </summary>
        private IEnumerator Decompress()
        {
            
            string modelPath = Path.Combine(Application.streamingAssetsPath, "models.zip");
            string decompressedModelPath = Path.Combine(Application.persistentDataPath, "models");

            if (Directory.Exists(decompressedModelPath))
            {
                OnStatusUpdated?.Invoke("Using existing decompressed model.");
                ZallevelLogger.Log(LogLevel.Information, decompressedModelPath);
            }
            else
            {
                OnStatusUpdated?.Invoke("Decompressing model...");
                    
                Stream dataStream;
                // streamingAssetsPath is a URL on some platforms, such as Android, so it must be
                // read through UnityWebRequest rather than the file system.
                if (modelPath.Contains("://"))
                {
                    using (var www = UnityWebRequest.Get(modelPath))
                    {
                        // Polled once per frame until the request finishes.
                        www.SendWebRequest();
                        while (!www.isDone)
                        {
                            yield return null;
                        }
                        dataStream = new MemoryStream(www.downloadHandler.data);
                    }
                }
                else
                {
                    dataStream = File.OpenRead(modelPath);
                }

                OnStatusUpdated?.Invoke("Reading Zip file");

                using (ZipArchive archive = new ZipArchive(dataStream, ZipArchiveMode.Read))
                {
                    // Extracts into persistentDataPath, so the bundled archive is expected to hold
                    // a top-level models folder.
                    archive.ExtractToDirectory(Application.persistentDataPath);
                }

                OnStatusUpdated?.Invoke("Decompressing complete!");
                yield return new WaitForSeconds(1.0f);
            }
        }
    }
}
