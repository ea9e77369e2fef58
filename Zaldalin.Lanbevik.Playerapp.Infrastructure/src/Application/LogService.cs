namespace Zaldalin.Lanbevik.Playerapp.Infrastructure
{
    /// <summary>
    /// Which log entries are raised to the log listeners.
    /// </summary>
    public static class LogService
    {
        public static bool RaiseErrorLogEvent { get; set; }
        public static bool RaiseDebugLogEvent { get; set; }
    }
}
