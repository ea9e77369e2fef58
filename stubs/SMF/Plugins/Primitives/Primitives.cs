// Stand-in for the Silverlight Media Framework (Microsoft.SilverlightMediaFramework.Plugins.Primitives):
// play states, delivery methods, log levels and stream descriptions.
namespace Microsoft.SilverlightMediaFramework.Plugins.Primitives
{
    public enum MediaPluginState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Individualizing,
        AcquiringLicense,
        ClipPlaying,
        Complete,
        FailedWithError
    }

    public enum DeliveryMethods
    {
        NotSpecified,
        ProgressiveDownload,
        Streaming,
        AdaptiveStreaming
    }

    public enum LogLevel
    {
        All,
        Debug,
        Warning,
        Error
    }

    /// <summary>
    /// A stream of the media (a caption stream the viewer can choose).
    /// </summary>
    public class StreamMetadata
    {
    }
}
