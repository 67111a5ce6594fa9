namespace RemoteAssistance
{
    /// <summary>
    /// The call settings the user chose, which CallManager.ApplyChanges applies again after a reconfiguration.
    /// </summary>
    public class CallSettingsRuntime
    {
        /// <summary>
        /// Full volume until the user sets one: 0 would mute the other side.
        /// </summary>
        public float RemoteUserVolume = 1;
        public bool IsActiveLoudspeaker;
        public bool IsMicrophoneMuted;
    }
}
