using System.Windows.Controls;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// The log console: the log text box and the scroll viewer around it, kept scrolled to the last
    /// line as log text is added.
    /// </summary>
    public class LogControl
    {
        private readonly ScrollViewer _scrollViewer;

        public LogControl(ref TextBox logTextBox, ref ScrollViewer logScrollViewer)
        {
            _scrollViewer = logScrollViewer;
            logTextBox.TextChanged += (s, e) => _scrollViewer.ScrollToVerticalOffset(_scrollViewer.ScrollableHeight);
        }
    }
}
