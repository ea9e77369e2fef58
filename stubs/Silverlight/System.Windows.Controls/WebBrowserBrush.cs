// Stand-in for the Silverlight runtime (System.Windows.Controls): a brush painting a snapshot of a web
// browser, so other elements can draw over it. Nothing is painted: the snapshot is the page the
// browser showed at the last Redraw.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class WebBrowserBrush : Brush
    {
        private WebBrowser _browser;

        /// <summary>
        /// The x:Name of the browser painted.
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// The address the browser showed at the last Redraw.
        /// </summary>
        internal Uri Snapshot { get; private set; }

        public void SetSource(WebBrowser source)
        {
            _browser = source;
            SourceName = source == null ? null : source.Name;
        }

        /// <summary>
        /// Takes a new snapshot of the browser: by SetSource, else the element named SourceName under
        /// the root visual.
        /// </summary>
        public void Redraw()
        {
            var browser = _browser ?? (Application.Current?.RootVisual as FrameworkElement)?.FindName(SourceName ?? string.Empty) as WebBrowser;
            Snapshot = browser?.Source;
        }
    }
}
