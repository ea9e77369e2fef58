// Stand-in for the Silverlight runtime (System.Windows.Automation.Provider): the scroll pattern, with the
// members the project calls.
namespace System.Windows.Automation.Provider
{
    public interface IScrollProvider
    {
        bool HorizontallyScrollable { get; }

        double HorizontalViewSize { get; }

        double HorizontalScrollPercent { get; }

        void SetScrollPercent(double horizontalPercent, double verticalPercent);
    }
}
