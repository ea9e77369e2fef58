// Stand-in for the Silverlight Media Framework (Microsoft.SilverlightMediaFramework.Core): event data
// holding one value, and which player features are shown.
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
}
