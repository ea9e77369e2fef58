// Stand-in for the Silverlight Media Framework (Microsoft.SilverlightMediaFramework.Core): event data
// holding one value, and the small enums of the player.
namespace Microsoft.SilverlightMediaFramework.Core
{
    /// <summary>
    /// SMF's event data is the project's own CustomEventArgs (003), so one type serves both names.
    /// </summary>
    public class CustomEventArgs<T> : Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<T>
    {
        public CustomEventArgs(T value) : base(value)
        {
        }
    }

    public enum FeatureVisibility
    {
        Disabled,
        Hidden,
        Visible
    }

    /// <summary>
    /// Why the current playlist item changed (read by the host after PlaylistItemChanged).
    /// </summary>
    public enum PlaylistItemChangeReasonType
    {
        NewTrack,
        Manual,
        Next,
        Previous,
        DoubleClicked
    }
}
