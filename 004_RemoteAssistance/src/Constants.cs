namespace RemoteAssistance
{
    /// <summary>
    /// Member names are in mixed case, so using ToString for a file extension gives "PNG" but
    /// "mp4".
    /// </summary>
    public enum EFileExtension
    {
        PNG, PDF, mp4, jpg
    }
    /// <summary>
    /// The order of the members fixes their numeric values: offline 0, busy 1, available 2, DISCONNECTED 3.
    /// </summary>
    public enum EStatus
    {
        offline, busy, available, DISCONNECTED
    }
}
