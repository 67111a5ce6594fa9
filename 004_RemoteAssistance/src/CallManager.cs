using Byn.Awrtc;
using Byn.Awrtc.Native;
using Byn.Awrtc.Unity;
using Dorlenia;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RemoteAssistance
{
    /// <summary>
    /// Owns one awrtc call at a time: builds it from the relay and signaling config, listens on the
    /// room id, and turns call events into the C# events below. Update must keep running for any
    /// event to fire.
    /// </summary>
    public class CallManager : MonoBehaviour
    {
        /// <summary>
        /// Join refuses room ids longer than this and raises OnFailConnection instead of listening.
        /// </summary>
        public const int MAX_CODE_LENGTH = 256;

        /// <summary>
        /// true if the call is connected and not shutting down
        /// </summary>
        public bool IsCallActive { get; private set; }
        public event System.Action<string> OnChatMessageReceived;
        /// <summary>
        /// The file the other side sent, rebuilt from its fragments.
        /// </summary>
        public event System.Action<RAFile> OnFileReceived;
        public event System.Action<RAFile, float> OnProgressSendFile;
        public event System.Action<RAFile> OnSuccessSendFile;
        public event System.Action<RAFile> OnFailSendFile;
        public event System.Action<ProcessedFrame> OnLocalFrameReceived;
        public event System.Action<ProcessedFrame> OnRemoteFrameReceived;
        public event System.Action OnSetupDoneWebRTC;
        public event System.Action OnStartConnectingWebRTC;
        public event System.Action OnConnectedWebRTC;
        /// <summary>
        /// An error/problem occured when trying to connect
        /// Connection failed while connecting, bad credentials, call args inconsistent
        /// </summary>
        public event System.Action OnFailConnection;

        /// <summary>
        /// Null between CleanupCall and the next SetupCall; Send, Configure and ApplyChanges call
        /// it without a null check.
        /// </summary>
        protected ICall mCall;
        protected MediaConfig mMediaConfig;
        /// <summary>
        /// Set only by CallAccepted and reset to INVALID in CleanupCall, so remote volume and file
        /// sends only reach a peer while a connection is up.
        /// </summary>
        protected ConnectionId mRemoteUserId = ConnectionId.INVALID;
        protected string mUseAddress;
        /// <summary>
        /// Deep copy of mMediaConfig taken in Configure, so setters can change mMediaConfig while
        /// the running call keeps its own values.
        /// </summary>
        protected MediaConfig mMediaConfigInUse;
        protected bool mAutoRejoin;
        /// <summary>
        /// SetAutoRejoin defaults to 4 seconds, so this 2 applies only when that is never called.
        /// </summary>
        protected float mRejoinTime = 2;
        protected IEnumerator mAutoRejoinCoroutine;
        protected FrameProcessor mFrameProcessor;
        protected CallSettingsRuntime settingsRuntime;
        protected CallManager_SendFile call_SendFile;
        /// <summary>
        /// Copied to the call in SetupCall, so SetShowLocalVideo only affects calls set up
        /// afterwards.
        /// </summary>
        protected bool mLocalFrameEvents = true;

        /// <summary>
        /// The media configuration of the current call (the copy Configure takes); ApplyChanges
        /// reapplies it.
        /// </summary>
        public MediaConfig MediaConfigInUse { get { return mMediaConfigInUse; } }

        private NativeAwrtcFactory factory;
        private WebRtcCSharp.AudioInput audioInput;
        protected MicrophonesManager microphonesManager;
        public MicrophonesManager MicrophonesManager => microphonesManager;

        /// <summary>
        /// The send-file helper and the microphone manager are created here, before Start, so Send
        /// and MicrophonesManager work before the factory is ready. Their native parts are wired
        /// later in OnCallFactoryReady.
        /// </summary>
        protected virtual void Awake()
        {
            settingsRuntime = new CallSettingsRuntime();
            call_SendFile = new CallManager_SendFile(
                (file, progress) => OnProgressSendFile?.Invoke(file, progress),
                (file) => OnSuccessSendFile?.Invoke(file),
                (file) => OnFailSendFile?.Invoke(file),
                (file) => OnFileReceived?.Invoke(file));
            microphonesManager = new MicrophonesManager();
            mFrameProcessor = gameObject.AddComponent<FrameProcessor>();
            mFrameProcessor.FrameProcessed += OnFrameProcessed;

            //to configure the call you can use the UnityCallFactory.Instance.CreateMediaConfig static function.
            //This will return different sub classes depending on the platform
            mMediaConfig = CreateMediaConfig();

            //copy config to mMediaConfigInUse
            mMediaConfigInUse = mMediaConfig;
        }

        protected virtual void Start()
        {
            // Set the log level before EnsureInit so factory startup messages are already filtered
            // to errors.
            UnityCallFactory.RequestLogLevelStatic(UnityCallFactory.LogLevel.Error);
            UnityCallFactory.EnsureInit(() => OnCallFactoryReady(), (error) => OnCallFactoryFailed(error));
        }

        /// <summary>
        /// The cast assumes the native factory; on any other backend this is null and the next line
        /// throws. Recording is switched off here, so audio comes only from inputs the
        /// MicrophonesManager registers.
        /// </summary>
        protected virtual void OnCallFactoryReady()
        {
            this.factory = UnityCallFactory.Instance.InternalFactory as Byn.Awrtc.Native.NativeAwrtcFactory;
            factory.NativeFactory.GetAudioManager().SetAllowRecording(false);
            audioInput = factory.NativeFactory.GetAudioInput();
            microphonesManager.Init(audioInput, this.transform);
            // Listeners should wait for this event before calling SetupCall, since the factory and
            // microphones are not ready until now.
            OnSetupDoneWebRTC?.Invoke();
        }

        protected virtual void OnCallFactoryFailed(string error)
        {
            Debug.LogError(GetType().Name + " can't start. The " + typeof(UnityCallFactory).Name + " failed to initialize with following error: " + error);
        }

        /// <summary>
        /// Unsubscribe before CleanupCall so a frame processed during teardown is not passed to a
        /// half-destroyed object. The factory object is destroyed too, so another CallManager in
        /// the scene would lose it.
        /// </summary>
        protected virtual void OnDestroy()
        {
            //unregistering events, for safety
            if (mFrameProcessor)
            {
                mFrameProcessor.FrameProcessed -= OnFrameProcessed;
            }
            CleanupCall();

            if (UnityCallFactory.Instance)
            {
                //Destroy the wrapper that holds all call references.
                GameObject.Destroy(UnityCallFactory.Instance.gameObject);
            }
        }

        protected virtual void Update()
        {
            if (mCall != null)
            {
                // Call events are only raised inside this Update, on the main thread, so the
                // handlers may touch Unity objects.
                mCall.Update();
            }
        }

        /// <summary>
        /// initial fresh start/call setup for call and settings
        /// </summary>
        public virtual void SetupCall()
        {
            Debug.Log("Setting up ...");

            // Throws if the signaling URL is empty, before any call is created.
            NetworkConfig config = CreateNetworkConfig();
            //Create/get the user media so we can render it and access (create*Track() methods)
            //Create call instance from the factory
            mCall = CreateCall(config);
            // Here mCall is null; a later Join or Send would throw.
            if (mCall == null)
            {
                Debug.Log("Failed to create the call");
                return;
            }
            //Disable or enable frame events.
            //LocalFrameEvents is recommended to be enabled for basic applications including testing and learning.
            //While LocalFrameEvents can be comfortable and allow fast setups it is not always the fastest/best solution.
            //You might want to create your own textures for local/remote streams and remote streams created with LocalFrameEvents can be limited when using
            //external signaling servers which don't send remote width+height info when creating the call
            mCall.LocalFrameEvents = mLocalFrameEvents;
            Debug.Log("Call created!");
            //configure all the events
            mCall.CallEvent += Call_CallEvent;

            //configure camera resolution and call setting like message transfer mode in all channel, e.g. for group call
            Configure();
        }

        /// <summary>
        /// Call this function to apply the call settings/MediaConfig, e.g. local resolution
        /// 
        /// The configuration will be copied in order to make sure its not changed while the call
        /// needs its values (asynchronous process in the internal call)
        /// 
        /// When this function is called the system will to shutdown all connection if any are still active,
        /// access the camera and then restart the call by trying to connect to the host and start a new signaling
        /// session.
        /// </summary>
        public virtual void Configure()
        {
            //we copy the mediaconfig so we can make changes to the original
            //while this call is still using it through its asnychronous process
            mMediaConfigInUse = mMediaConfig.DeepClone();

            // An explicit device name is kept. Otherwise the first non-front-facing camera is
            // used, else the first listed camera, else an empty string.
            if (mMediaConfigInUse.Video && (string.IsNullOrEmpty(mMediaConfigInUse.VideoDeviceName)))
            {
                //make sure we use the right camera
                string[] devices = UnityCallFactory.Instance.GetVideoDevices();
                if (devices == null || devices.Length == 0)
                {
                    Debug.Log("no device found or no device information available");
                }
                else
                {
                    //list all devices and determine if its a front facing or back facing camera as configure by the browser or OS really
                    //Some app might need the back facing camera while others prefer the front facing one
                    foreach (string device in devices)
                    {
                        Debug.Log("device found: " + device + " IsFrontFacing: " + (UnityCallFactory.Instance.IsFrontFacing(device)));
                    }
                }

                mMediaConfigInUse.VideoDeviceName = GetDefaultVideoDevice();
            }

            // mCall must not be null here; SetupCall returns early when creation failed.
            mCall.Configure(mMediaConfigInUse);
            OnStartConnectingWebRTC?.Invoke();
        }

        protected virtual ICall CreateCall(NetworkConfig netConfig)
        {
            return UnityCallFactory.Instance.Create(netConfig);
        }

        /// <summary>
        /// Failures and CallEnded all go through InternalResetCall, which destroys the call and may
        /// schedule a rejoin. After that mCall is null until SetupCall runs again.
        /// </summary>
        protected virtual void Call_CallEvent(object sender, CallEventArgs e)
        {
            switch (e.Type)
            {
                case CallEventType.WaitForIncomingCall:
                    Debug.Log("Waiting for incoming call address: " + ((WaitForIncomingCallEventArgs)e).Address);
                    break;
                case CallEventType.CallAccepted:
                    //Some is calling user and the signaling server has connected us. As soon as
                    //the peer connection is established.
                    Debug.Log("Connection established");
                    // Kept as the single remote peer; a second CallAccepted replaces it.
                    mRemoteUserId = ((CallAcceptedEventArgs)e).ConnectionId;
                    OnConnectedWebRTC?.Invoke();
                    Debug.Log("New connection with id: " + mRemoteUserId + " audio:" + mCall.HasAudioTrack(mRemoteUserId) + " video:" + mCall.HasVideoTrack(mRemoteUserId));
                    break;
                case CallEventType.CallEnded:
                    //Call ended gracefully
                    Debug.Log("Call ended");
                    CallEndedEventArgs ended = e as CallEndedEventArgs;
                    // ended is used without a null check, so a CallEnded event must carry
                    // CallEndedEventArgs.
                    mFrameProcessor.FreeConnection(ended.ConnectionId);
                    // Free the frames before the reset; CleanupCall also frees all of them.
                    InternalResetCall();
                    LazyCreateSingleton<RemoteAssistanceManager>.instance.OnOtherUserQuit();
                    break;
                case CallEventType.ListeningFailed:
                    //The designated listening client failed to initialize. Most likely because
                    //the listening user id was already taken. 
                    Debug.Log("Could not listen on address. Trying to connect to waiting user on " + mUseAddress);
                    // When the room id is already being listened on, the other side is treated as
                    // host and this side calls it. IsCallActive stays true.
                    mCall.Call(mUseAddress);
                    break;
                case CallEventType.ConnectionFailed:
                    //The client tried to connect with the other peer/user failed. Could be the connection and/or configuration.
                    //No ice servers or no data channels where created or internal error
                    ErrorEventArgs args = e as ErrorEventArgs;
                    Debug.Log("Connection failed error: " + args.Info);
                    InternalResetCall();
                    OnFailConnection?.Invoke();
                    break;
                case CallEventType.ConfigurationFailed:
                    //Call failed while trying to access the microphone and acamera or internal error
                    ErrorEventArgs args2 = e as ErrorEventArgs;
                    Debug.Log("Configuration failed error: " + args2.Info);
                    InternalResetCall();
                    OnFailConnection?.Invoke();
                    break;
                //FrameUpdate gets fired whenever the a local or remote frame is received. Usually while
                //In an active call or when configured triggers a event.
                case CallEventType.FrameUpdate:
                    {
                        if (e is FrameUpdateEventArgs)
                        {
                            FrameUpdateEventArgs frameUpdateEventArgs = (FrameUpdateEventArgs)e;
                            UpdateFrame(frameUpdateEventArgs);
                        }
                    }
                    break;
                //When messages are received through the call mMessage events or the DataMessage event will triggers,
                //depending on how the other user send the message
                case CallEventType.Message:
                    MessageEventArgs messageArgs = e as MessageEventArgs;
                    ChatMessageReceived(messageArgs.Content);
                    break;
                case CallEventType.DataMessage:
                    DataMessageEventArgs dataArgs = e as DataMessageEventArgs;
                    // Binary data-channel messages always go to the file receiver; text goes to
                    // chat.
                    call_SendFile.ReceiveFile(dataArgs.Content);
                    break;
            }
        }

        /// <summary>
        /// Safe to call repeatedly: every step checks for null.
        /// </summary>
        protected virtual void CleanupCall()
        {
            //free up the frame buffer allocated by the frame updates
            if (mFrameProcessor != null) mFrameProcessor.FreeAll();


            if (mCall != null)
            {
                IsCallActive = false;
                mRemoteUserId = ConnectionId.INVALID;

                Debug.Log("Destroying call!");
                mCall.CallEvent -= Call_CallEvent;
                //Shutdown the call
                mCall.Dispose();
                mCall = null;

                Debug.Log("Triggering garbage collection");
                //trigger garbage collection and wait for all objects to be cleaned correctly
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                Debug.Log("Call destroyed");
            }
        }

        public virtual MediaConfig CreateMediaConfig()
        {
            MediaConfig conf = new MediaConfig();
            // The first MediaConfig is discarded right away; the native config is the one
            // returned.
            conf = new NativeMediaConfig()
            {
                AudioOptions =
            {
                //by default Web browsers try to play the audio through the currently active microphone
                //unless noise cancelling is enabled. This section is mainly for Web and doesn't do anything
                //when using native (desktop, mobile) apps
                echo_cancellation = true
            }
            };

            //if audio and video is enabled the app will ask for permission on launch.
            conf.Audio = true;
            conf.Video = true;

            //when using native apps/UWA a different device name might be required.
            //Usually the main camera is the one where VideoDeviceName is null or empty
            conf.VideoDeviceName = null;

            //RGBA_32 is the main and most used format.
            //If your engine/system requires a different format you could change it to I420 for example.
            //Changing the format doesn't speed up the process much as frames will often not be
            //converted unless explicitly requested using the FrameProcessor or Frame.GetBuffer() call.
            conf.Format = FramePixelFormat.RGBA_32;

            //Sets the minimum resolution. Usually video can't start unless the resolution is this big.
            //IF the video starts the user will be asked to approve the configuration/resolution.
            conf.MinWidth = 160;
            conf.MinHeight = 120;

            //Sets the maximum resolution. during video startup the user will be asked to approve the configuration/resolution.
            //The resolution will usually be smaller.
            conf.MaxWidth = 3840;
            conf.MaxHeight = 2160;

            //The most interesting setting as it controls internal hardware settings.
            //At first the app will try to setup the camera as requested by ideal. This makes sure your setup is not too
            //demanding for devices when allowing infinite big resolutions.
            //Hint: On mobile devices the ideal resolution is landscape and not portrait. Flip width and height for portrait resolution.
            conf.IdealWidth = 160;
            conf.IdealHeight = 120;
            conf.IdealFrameRate = 30;

            return conf;
        }

        /// <summary>
        /// Performs a hard reset of the current call.
        /// </summary>
        public virtual void ResetCall()
        {
            // Turn off auto rejoin first; otherwise InternalResetCall would schedule a new join.
            StopAutoRejoin();
            InternalResetCall();
        }

        /// <summary>
        /// Turns auto rejoin off and stops a rejoin that is waiting.
        /// </summary>
        protected void StopAutoRejoin()
        {
            mAutoRejoin = false;
            if (mAutoRejoinCoroutine != null)
            {
                StopCoroutine(mAutoRejoinCoroutine);
                mAutoRejoinCoroutine = null;
            }
        }

        protected void TriggerRejoinTimer()
        {
            Debug.Log("Restarting in " + mRejoinTime + " seconds!");
            // Only one handle is kept. Calling this twice without StopAutoRejoin leaves the first
            // coroutine running with no way to stop it.
            mAutoRejoinCoroutine = CoroutineRejoin();
            StartCoroutine(mAutoRejoinCoroutine);
        }

        /// <summary>
        /// Resets the current call without changing the rejoin settings.
        /// </summary>
        protected void InternalResetCall()
        {
            CleanupCall();
            if (mAutoRejoin)
            {
                TriggerRejoinTimer();
            }
        }

        public virtual void SetRemoteVolume(float volume)
        {
            if (mCall == null)
                return;

            if (mRemoteUserId == ConnectionId.INVALID)
            {
                return;
            }

            // The volume is stored only when a peer exists, so ApplyChanges cannot reapply a value
            // set before connecting.
            mCall.SetVolume(volume, mRemoteUserId);
            settingsRuntime.RemoteUserVolume = volume;
        }

        public string[] GetVideoDevices()
        {
            if (CanSelectVideoDevice())
            {
                List<string> list = new List<string>();
                string[] detailedList = UnityCallFactory.Instance.GetVideoDevices();

                //this the default listing (none/any) without the details like back or font camera. Similar to the web version.
                list.Add("Any");
                //append the detailed list behind. (If you use the none/any option make sure you don't miss it when
                //using the deviceName.
                list.AddRange(detailedList);
                return list.ToArray();
            }
            else
            {
                // The "Default" placeholder is not a real device name.
                return new string[] { "Default" };
            }
        }

        /// <summary>
        /// default is the device not front facing
        /// </summary>
        /// <returns></returns>
        public string GetDefaultVideoDevice()
        {
            // Returns an empty string when the camera can't be chosen or none is listed; Configure
            // stores that as the device name.
            if (UnityCallFactory.Instance.CanSelectVideoDevice()) //return "" when no selectable camera - for uwa
            {
                string[] devices = UnityCallFactory.Instance.GetVideoDevices();
                if (devices != null && devices.Length != 0)
                {
                    foreach (string device in devices)
                    {
                        if (!UnityCallFactory.Instance.IsFrontFacing(device))
                        {
                            return device;
                        }
                    }
                    return devices[0];
                }
            }
            return "";
        }

        public bool CanSelectVideoDevice()
        {
            return UnityCallFactory.Instance.CanSelectVideoDevice();
        }

        /// <summary>
        /// Join a session as host by calling Listen on the signaling server.
        /// </summary>
        public virtual void Join()
        {
            string address = LazyCreateSingleton<RemoteAssistanceManager>.instance.CallData.RoomCallID;

            // address is not null-checked, so a null RoomCallID throws here.
            if (address.Length > MAX_CODE_LENGTH)
            {
                Debug.LogError("Address can't be longer than " + MAX_CODE_LENGTH);
                OnFailConnection?.Invoke();
                return;
            }

            mUseAddress = address;
            InternalJoin();
        }

        /// <summary>
        /// Internal join function that either starts "Call" or "Listen" on the call object
        /// </summary>
        protected void InternalJoin()
        {
            //keep in mind this call is asynchronous. IsListening will immediately be true but it might
            //take a second or so to really fire events
            if (this.IsCallActive)
            {
                Debug.LogError("Join call failed. Call is already/still active");
                return;
            }


            // Set before Listen returns, because Listen is asynchronous; a second join in between
            // is then refused.
            IsCallActive = true;
            mCall.Listen(mUseAddress);

        }

        /// <summary>
        /// Starts a new session after the given wait time. This function will also trigger a reset of the object.
        /// </summary>
        protected IEnumerator CoroutineRejoin()
        {
            // Uses real time, so the wait still runs while Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(mRejoinTime);
            // A new call is set up before joining, since InternalResetCall left mCall null.
            SetupCall();
            InternalJoin();
        }

        public virtual void Send(string msg)
        {
            mCall.Send(msg);
        }

        public void Send(RAFile file)
        {
            // While no peer is connected, the INVALID id is passed through unchanged.
            call_SendFile.SendFile(mCall, mRemoteUserId, file);
        }

        public void SetAudio(bool value)
        {
            // These setters change only the template; they take effect at the next Configure.
            mMediaConfig.Audio = value;
        }

        public void SetVideo(bool value)
        {
            mMediaConfig.Video = value;
        }

        public virtual void SetFormat(FramePixelFormat format)
        {
            mMediaConfig.Format = format;
        }

        public void SetVideoDevice(string deviceName)
        {
            mMediaConfig.VideoDeviceName = deviceName;
        }

        /// <summary>
        /// Width and height are only ideal. Hardware and native asking (on some platforms) for resolution changes
        /// might change this.
        /// </summary>
        public void SetIdealResolution(int width, int height)
        {
            mMediaConfig.IdealWidth = width;
            mMediaConfig.IdealHeight = height;
        }

        /// <summary>
        /// Ideal Fps only request to the system/hardware. There is no guarantee that this will happen.
        /// </summary>
        public void SetIdealFps(int fps)
        {
            mMediaConfig.IdealFrameRate = fps;
        }

        public void SetShowLocalVideo(bool showLocalVideo)
        {
            mLocalFrameEvents = showLocalVideo;
        }

        public void SetAutoRejoin(bool rejoin, float rejoinTime = 4)
        {
            mAutoRejoin = rejoin;
            mRejoinTime = rejoinTime;
        }

        #region WebRtc Native

        /// <summary>
        /// Reports false when there is no call, whatever the device state is.
        /// </summary>
        public bool GetLoudspeakerStatus() => mCall != null && UnityCallFactory.Instance.GetLoudspeakerStatus();

        public void SetLoudspeakerStatus(bool state)
        {
            if (mCall != null)
            {
                UnityCallFactory.Instance.SetLoudspeakerStatus(state);
                settingsRuntime.IsActiveLoudspeaker = state;
            }
        }

        public void SetMute(bool state)
        {
            if (mCall != null)
            {
                mCall.SetMute(state);
                settingsRuntime.IsMicrophoneMuted = state;
            }
        }

        /// <summary>
        /// With no call this reports muted, so the UI shows the mic as off.
        /// </summary>
        public bool IsMute() => mCall == null || mCall.IsMute();

        #endregion


        /// <summary>
        /// Reconfigures with the config in use, not the template. Then the stored mute, speaker and
        /// volume are reapplied, since reconfiguring may reset them.
        /// </summary>
        public void ApplyChanges()
        {
            mCall.Configure(mMediaConfigInUse);

            SetMute(settingsRuntime.IsMicrophoneMuted);
            if (Application.isMobilePlatform)
            {
                // The loudspeaker is only reapplied on mobile platforms.
                SetLoudspeakerStatus(settingsRuntime.IsActiveLoudspeaker);
            }
            SetRemoteVolume(settingsRuntime.RemoteUserVolume);
        }

        protected virtual void UpdateFrame(FrameUpdateEventArgs frameUpdateEventArgs)
        {
            mFrameProcessor.Process(frameUpdateEventArgs);
        }

        protected virtual void OnFrameProcessed(ProcessedFrame frame)
        {
            // Each frame goes to exactly one event: remote frames return early.
            if (frame.MetaData.IsRemote)
            {
                OnRemoteFrameReceived?.Invoke(frame);
                return;
            }

            OnLocalFrameReceived?.Invoke(frame);
        }

        protected virtual void ChatMessageReceived(string txt)
        {
            //Called for every message received through call.Send and call.SendTo. 
            OnChatMessageReceived?.Invoke(txt);
        }

        protected NetworkConfig CreateNetworkConfig()
        {
            RemoteAssistanceConfig config = LazyCreateSingleton<RemoteAssistanceManager>.instance.Config;
            NetworkConfig networkConfig = new NetworkConfig();

            // The first server uses credentials; the second is added without any. An empty URI
            // skips that entry.
            if (!string.IsNullOrEmpty(config.iceServerUri))
                networkConfig.IceServers.Add(new IceServer(config.iceServerUri, config.iceServerUsername, config.iceServerPassword));

            if (!string.IsNullOrEmpty(config.iceServerUri2))
                networkConfig.IceServers.Add(new IceServer(config.iceServerUri2));

            networkConfig.SignalingUrl = config.signalingServerUri;
            // A null URL passes this check and is given to the call as is.
            if (networkConfig.SignalingUrl == "")
                throw new System.InvalidOperationException("set signaling URL is empty");

            // Keeps the signaling connection open after the peer connects, so later
            // ListeningFailed retries and rejoins can use it.
            networkConfig.KeepSignalingAlive = true;

            return networkConfig;
        }
    }
}
