// Stand-in for the Silverlight Media Framework (Microsoft.SilverlightMediaFramework.Plugins): the
// plugin interfaces the player and its host use.
using System;
using System.Windows;
using System.Windows.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;

namespace Microsoft.SilverlightMediaFramework.Plugins
{
    public interface IPlugin
    {
        event Action<IPlugin> PluginUnloaded;
    }

    public interface IMediaPlugin : IPlugin
    {
        FrameworkElement VisualElement { get; }
        Stretch Stretch { get; set; }
        MediaPluginState CurrentState { get; }
        LicenseAcquirer LicenseAcquirer { get; set; }
        bool AutoPlay { get; set; }
        TimeSpan Position { get; }

        /// <summary>
        /// Buffered share of the media, 0 to 1.
        /// </summary>
        event Action<IMediaPlugin, double> BufferingProgressChanged;

        /// <summary>
        /// Downloaded share of the media, 0 to 1.
        /// </summary>
        event Action<IMediaPlugin, double> DownloadProgressChanged;
    }

    /// <summary>
    /// A plugin for adaptive (smooth) streaming; none is loaded here.
    /// </summary>
    public interface IAdaptiveMediaPlugin : IMediaPlugin
    {
    }
}
