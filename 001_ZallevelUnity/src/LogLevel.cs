namespace Zallevel.Unity
{
    /// <summary>
    /// Severity of a ZallevelLogger record; a record passes when its value is not above
    /// ZallevelLogger.Level, so Trace, the highest, lets every record through.
    /// </summary>
    public enum LogLevel
    {
        Error,
        Warning,
        Information,
        Debug,
        Trace
    }
}
