// Stand-in for the Silverlight runtime (System.Windows.Interop): the plug-in host's content area and
// start-up parameters.
using System.Collections.Generic;

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Content = new Content();
            InitParams = new Dictionary<string, string>();
        }

        public Content Content { get; private set; }

        public IDictionary<string, string> InitParams { get; internal set; }

        public Uri Source { get; internal set; }
    }

    public sealed class Content
    {
        public Content()
        {
            // This stub starts at a fixed 1024 by 768, unlike Silverlight, where ActualWidth and
            // ActualHeight report the plug-in's real size.
            ActualWidth = 1024;
            ActualHeight = 768;
        }

        public event EventHandler Resized;
        public event EventHandler FullScreenChanged;

        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }

        public bool IsFullScreen { get; set; }

        /// <summary>
        /// The host's window was resized (the launcher's "size").
        /// </summary>
        internal void Resize(double width, double height)
        {
            var previous = new Size(ActualWidth, ActualHeight);
            ActualWidth = width;
            ActualHeight = height;
            Resized?.Invoke(this, EventArgs.Empty);
            (Application.Current?.RootVisual as FrameworkElement)?.RaiseStretchSizeChanged(previous, new Size(width, height));
        }
    }
}
