// Stand-in for the Silverlight runtime (System.Windows): layout requests. No layout runs here, so a
// request has nothing to do.
namespace System.Windows
{
    public abstract partial class UIElement
    {
        public void InvalidateMeasure()
        {
        }
    }
}
