// Stand-in for the Silverlight runtime (System.Windows.Automation.Peers): a ScrollViewer's peer, which
// reports and sets its horizontal scrolling in percent of the scrollable width.
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace System.Windows.Automation.Peers
{
    public class ScrollViewerAutomationPeer : FrameworkElementAutomationPeer, IScrollProvider
    {
        /// <summary>
        /// The percent reported when there is no scrolling (ScrollPatternIdentifiers.NoScroll).
        /// </summary>
        private const double NoScroll = -1;

        private readonly ScrollViewer _viewer;

        public ScrollViewerAutomationPeer(ScrollViewer owner) : base(owner)
        {
            _viewer = owner;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            return patternInterface == PatternInterface.Scroll ? this : null;
        }

        public bool HorizontallyScrollable
        {
            get { return _viewer.ScrollableWidth > 0; }
        }

        /// <summary>
        /// The visible part of the content's width, in percent.
        /// </summary>
        public double HorizontalViewSize
        {
            get { return _viewer.ExtentWidth <= 0 ? 100 : Math.Min(100, _viewer.ViewportWidth * 100 / _viewer.ExtentWidth); }
        }

        public double HorizontalScrollPercent
        {
            get { return HorizontallyScrollable ? _viewer.HorizontalOffset * 100 / _viewer.ScrollableWidth : NoScroll; }
        }

        /// <summary>
        /// Scrolls to the percentages given; NoScroll leaves that direction as it is.
        /// </summary>
        public void SetScrollPercent(double horizontalPercent, double verticalPercent)
        {
            if (horizontalPercent != NoScroll)
            {
                _viewer.ScrollToHorizontalOffset(_viewer.ScrollableWidth * horizontalPercent / 100);
            }
            if (verticalPercent != NoScroll)
            {
                _viewer.ScrollToVerticalOffset(_viewer.ScrollableHeight * verticalPercent / 100);
            }
        }
    }
}
