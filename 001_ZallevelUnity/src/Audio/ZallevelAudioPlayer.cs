using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Zallevel.Unity.Chat;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace Zallevel.Unity.Audio
{
    /// <summary>
    /// ZallevelAudioPlayer plays the audio attached to a list of chat messages, one after another.
    /// </summary>
    public class ZallevelAudioPlayer : MonoBehaviour
    {
        [Tooltip("The audio source.")]
        public AudioSource audioSource;

        private AudioClip _audioClip;
        
        private bool _isPlaying;

        public bool IsPlaying => _isPlaying;
        
        private List<Message> _messages;

        private Coroutine _playCoroutine;
        
        /// <summary>
        /// Triggered when the playback stops.
        /// </summary>
        public event Action OnPlayStop;
        
        /// <summary>
        /// Triggered when the playback starts.
        /// </summary>
        public event Action OnPlayStart;
        
        /// <summary>
        /// Triggered when a message is about to be played.
        /// </summary>
        public event Action<ZallevelMessaging, Message> OnPlayMessage;
        
        /// <summary>
        /// Ignored while already playing. The list is kept by reference, so changing it during
        /// playback makes the foreach throw.
        /// </summary>
        public void StartPlay(ZallevelMessaging messaging, List<Message> messages)
        {
            if (!_isPlaying)
            {
                _isPlaying = true;
                _messages = messages;
                _playCoroutine = StartCoroutine(PlayMessages(messaging));
            }
        }
        
        /// <summary>
        /// The coroutine is stopped first, so its own cleanup never runs and OnPlayStop fires only
        /// once.
        /// </summary>
        public void StopPlay()
        {
            if (_isPlaying)
            {
                if (_playCoroutine != null)
                    StopCoroutine(_playCoroutine);
                _playCoroutine = null;
                audioSource.Stop();
                _isPlaying = false;
                _messages = null;
                OnPlayStop?.Invoke();
            }
        }
        
      
        private IEnumerator PlayMessages(ZallevelMessaging messaging)
        {
            OnPlayStart?.Invoke();
            // Messages without audio still raise OnPlayMessage but continue at once.
            foreach (var message in _messages)
            {
                OnPlayMessage?.Invoke(messaging, message);
                if (message.Audio != null)
                {
                    // The audio is fetched before its path is read. If the file is still missing,
                    // "empty.mp3" is used in its place.
                    message.DownloadAudioIfNotExist();
                    var file = message.Audio.GetFile();
                    if (!File.Exists(file))
                        file = Utility.GetTemporaryFile("empty.mp3");
                    
                    var clip = GetAudioClip(file);
                    
                    // A null clip leaves the source idle, so the wait below ends at once and the
                    // next message follows.
                    if (clip != null)
                    {
                        audioSource.clip = clip;
                        audioSource.Play();
                        Debug.Log("Play audio...");
                    }

                    // Waits frame by frame until the clip ends or StopPlay clears _isPlaying.
                    while (audioSource.isPlaying && _isPlaying)
                    {
                        yield return null;
                    }
                }
            }
            
            // The natural end repeats StopPlay's cleanup, so listeners see one OnPlayStop either
            // way.
            audioSource.Stop();
            _isPlaying = false;
            _messages = null;
            OnPlayStop?.Invoke();
        }

        /// <summary>
        /// Retrieves an AudioClip from a specified file path.
        /// </summary>
        /// <remarks>
        /// This method first converts the specified file path to a URI with a scheme of 'file' using System.UriBuilder.
        /// This ensures that the path is correctly formatted for use with UnityWebRequest's GetAudioClip method.
        /// The method then creates a UnityWebRequest and sends it to download the audio clip from the URI.
        /// If the request is successful, the method returns the downloaded AudioClip.
        /// If any error occurs during this process, the method logs the error message and returns null.
        /// </remarks>
        /// <param name="file">The file path of the audio clip.</param>
        /// <returns>Returns the audio clip if the operation was successful; otherwise, it returns null.</returns>
        private static AudioClip GetAudioClipOld(string file)
        {
            if (!Utility.RunIntoUnity)
                return null;
            
            AudioClip clip = null;
            
            // Converting the path to a URI with the 'file' scheme
            var builder = new UriBuilder(file) { Scheme = Uri.UriSchemeFile };
            var uri = builder.ToString();

            // Creating a UnityWebRequest to download the audio clip
            using var request = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.MPEG);
            
            // Sending the request
            request.SendWebRequest();

            try
            {
                // Downloading the file
                while (!request.isDone)
                {
                    // Wait for the request to complete
                    Task.Delay(5);
                }

                // Checking for successful result
                if (request.result == UnityWebRequest.Result.Success)
                {
                    // Getting the downloaded audio clip
                    clip = DownloadHandlerAudioClip.GetContent(request);
                }
                else
                {
                    // Logging error message if request was not successful
                    ZallevelLogger.Log(LogLevel.Error, "Error loading audio clip: " + file);
                    ZallevelLogger.Log(LogLevel.Error, request.error);
                }
            }
            catch (Exception e)
            {
                // Logging error message if any exception occurred
                ZallevelLogger.Log(LogLevel.Error, "Error loading audio clip: " + file);
                ZallevelLogger.Log(LogLevel.Error, e.Message);
            }

            return clip;
        }

        /// <summary>
        /// Retrieves an audio clip from a file.
        /// </summary>
        /// <remarks>
        /// This method first converts the specified file path to a URI with a scheme of 'file' using System.UriBuilder.
        /// This ensures that the path is correctly formatted for use with UnityWebRequest's DownloadHandlerAudioClip method.
        /// The method then creates a DownloadHandlerAudioClip and sends a UnityWebRequest to download the audio clip from the URI.
        /// If the request is successful, the method returns the downloaded AudioClip.
        /// If any error occurs during this process, the method logs the error message and returns null.
        /// </remarks>
        /// <param name="file">The file path of the audio clip.</param>
        /// <returns>Returns the audio clip if the operation was successful; otherwise, it returns null.</returns>
        private static AudioClip GetAudioClip(string file)
        {
            // Returns null when Utility.RunIntoUnity is false.
            if (!Utility.RunIntoUnity)
                return null;

            AudioClip clip = null;

            // Converting the path to a URI with the 'file' scheme
            var builder = new UriBuilder(new Uri(file)) { Scheme = Uri.UriSchemeFile };
            var uri = builder.ToString();

            var handlerAudioClip = new DownloadHandlerAudioClip(uri, AudioType.MPEG);
            
            // Very important for correctly loading an audio file.
            handlerAudioClip.compressed = true;

            try
            {
                using var request = new UnityWebRequest(
                    uri, 
                    UnityWebRequest.kHttpVerbGET, 
                    handlerAudioClip, 
                    null);
                
                // Sending the request
                request.SendWebRequest();

                // Downloading the file
                while (!request.isDone)
                {
                    // Wait for the request to complete or fail
                    Task.Delay(5);
                }

                // Checking for successful response - using responseCode because 
                // result will be ConnectionError. See the difference to
                // https://docs.unity3d.com/ScriptReference/Networking.DownloadHandler-error.html
                // https://docs.unity3d.com/ScriptReference/Networking.DownloadHandler-isDone.html
                if (request.responseCode == (long)HttpStatusCode.OK)
                {
                    // Getting the downloaded audio clip
                    clip = handlerAudioClip.audioClip;
                }
                else
                {
                    // Logging error message if request was not successful
                    ZallevelLogger.Log(LogLevel.Error, "Error loading audio clip: " + file);
                    ZallevelLogger.Log(LogLevel.Debug, "Response code: " + request.responseCode);
                }
            }
            catch (Exception e)
            {
                // Logging error message if any exception occurred
                ZallevelLogger.Log(LogLevel.Error, "Error loading audio clip: " + file);
                ZallevelLogger.Log(LogLevel.Error, e.Message);
            }

            return clip;
        }
    }
}
