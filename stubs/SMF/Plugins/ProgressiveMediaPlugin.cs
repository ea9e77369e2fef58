// Stand-in for the Silverlight Media Framework (Microsoft.SilverlightMediaFramework.Plugins): the
// progressive-download media plugin. Opening reads the whole source for real (the item's stream, a
// local file or an HTTP address through .NET's networking), so a missing one fails; a protected item
// asks its licence acquirer first (a cancelled acquisition closes it, a stop gives it up). Playing
// moves the position by the clock on the dispatcher; nothing is decoded or heard. The length is the
// item's Duration, else the size at 128 kbit/s.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;

namespace Microsoft.SilverlightMediaFramework.Plugins
{
    internal sealed class ProgressiveMediaPlugin : IMediaPlugin
    {
        private static readonly HttpClient _client = new HttpClient();
        private readonly SMFPlayer _player;
        private readonly DispatcherTimer _clock = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private DateTime _lastTick;
        private TimeSpan _duration;
        private bool _opened;
        private bool _playRequested;
        private bool _aboutToEndRaised;
        private bool _unloaded;

        internal ProgressiveMediaPlugin(SMFPlayer player)
        {
            _player = player;
            // The visual element is an empty Grid, so the media presenter shows nothing, unlike
            // the public progressive plugin, whose visual element is a Silverlight MediaElement
            // that renders the media.
            VisualElement = new Grid();
            _clock.Tick += Clock_Tick;
        }

        public event Action<IPlugin> PluginUnloaded;
        public event Action<IMediaPlugin, double> BufferingProgressChanged;
        public event Action<IMediaPlugin, double> DownloadProgressChanged;

        public FrameworkElement VisualElement { get; private set; }
        /// <summary>
        /// Stretch is only stored and is never applied to anything in this stub, whereas the public
        /// plugin passes it on to its MediaElement to size the video.
        /// </summary>
        public Stretch Stretch { get; set; }
        public MediaPluginState CurrentState { get; private set; }
        public LicenseAcquirer LicenseAcquirer { get; set; }
        public bool AutoPlay { get; set; }
        public TimeSpan Position { get; private set; }

        /// <summary>
        /// Reads the item's media off the dispatcher, then goes on with it there.
        /// </summary>
        internal void Open(PlaylistItem item)
        {
            _opened = false;
            _clock.Stop();
            Position = TimeSpan.Zero;
            _aboutToEndRaised = false;
            SetState(MediaPluginState.Opening);
            var dispatcher = Dispatcher.Current;
            Task.Run(async () =>
            {
                try
                {
                    long length = await Read(item, p => dispatcher.BeginInvoke(() => Progress(p)));
                    dispatcher.BeginInvoke(() => Opened(item, length));
                }
                catch (Exception ex)
                {
                    dispatcher.BeginInvoke(() => Failed(ex));
                }
            });
        }

        internal void Play()
        {
            _playRequested = true;
            if (!_opened || CurrentState == MediaPluginState.Playing)
            {
                return;
            }
            if (Position >= _duration)
            {
                Position = TimeSpan.Zero;
                _aboutToEndRaised = false;
            }
            _lastTick = DateTime.UtcNow;
            _clock.Start();
            SetState(MediaPluginState.Playing);
        }

        internal void Pause()
        {
            _playRequested = false;
            if (_opened)
            {
                _clock.Stop();
                SetState(MediaPluginState.Paused);
            }
        }

        /// <summary>
        /// Stops opened media, or media still acquiring its licence (the acquisition's end is then
        /// heard of no more).
        /// </summary>
        internal void Stop()
        {
            _playRequested = false;
            if (_opened || CurrentState == MediaPluginState.AcquiringLicense)
            {
                _clock.Stop();
                Position = TimeSpan.Zero;
                _aboutToEndRaised = false;
                SetState(MediaPluginState.Stopped);
            }
        }

        internal void Seek(TimeSpan position)
        {
            Position = position < TimeSpan.Zero ? TimeSpan.Zero : position > _duration ? _duration : position;
        }

        /// <summary>
        /// The plugin is let go (another item loads): nothing of it is heard of any more.
        /// </summary>
        internal void Unload()
        {
            _unloaded = true;
            _clock.Stop();
            PluginUnloaded?.Invoke(this);
        }

        private static async Task<long> Read(PlaylistItem item, Action<double> progress)
        {
            Stream stream = item.StreamSource;
            HttpResponseMessage answer = null;
            if (stream == null)
            {
                if (item.MediaSource == null)
                {
                    throw new InvalidOperationException("The item has no media source.");
                }
                if (item.MediaSource.IsFile)
                {
                    stream = File.OpenRead(item.MediaSource.LocalPath);
                }
                else
                {
                    answer = await _client.GetAsync(item.MediaSource, HttpCompletionOption.ResponseHeadersRead);
                    answer.EnsureSuccessStatusCode();
                    stream = await answer.Content.ReadAsStreamAsync();
                }
            }
            else if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            long total = answer?.Content.Headers.ContentLength ?? (stream.CanSeek ? stream.Length : 0), read = 0;
            try
            {
                var buffer = new byte[65536];
                int n;
                while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    read += n;
                    if (total > 0)
                    {
                        progress((double)read / total);
                    }
                }
            }
            finally
            {
                if (stream != item.StreamSource)
                {
                    stream.Dispose();
                }
                answer?.Dispose();
            }
            progress(1);
            return read;
        }

        private void Progress(double progress)
        {
            if (!_unloaded)
            {
                DownloadProgressChanged?.Invoke(this, progress);
                BufferingProgressChanged?.Invoke(this, progress);
            }
        }

        private void Opened(PlaylistItem item, long length)
        {
            if (_unloaded)
            {
                return;
            }
            _duration = item.Duration ?? TimeSpan.FromSeconds(length * 8 / 128000.0);
            if (!item.IsDRM)
            {
                Ready();
                return;
            }
            SetState(MediaPluginState.AcquiringLicense);
            var acquirer = LicenseAcquirer ?? new LicenseAcquirer();
            EventHandler<AcquireLicenseCompletedEventArgs> done = null;
            done = (s, e) =>
            {
                acquirer.AcquireLicenseCompleted -= done;
                if (CurrentState != MediaPluginState.AcquiringLicense)
                {
                    return;
                }
                if (e.Error != null)
                {
                    Failed(e.Error);
                }
                else if (e.Cancelled)
                {
                    SetState(MediaPluginState.Closed);
                }
                else if (!_unloaded)
                {
                    Ready();
                }
            };
            acquirer.AcquireLicenseCompleted += done;
            acquirer.AcquireLicenseAsync(item.StreamSource);
        }

        private void Ready()
        {
            _opened = true;
            SetState(MediaPluginState.Buffering);
            _player.PluginOpened();
            if (AutoPlay || _playRequested)
            {
                Play();
            }
            else
            {
                SetState(MediaPluginState.Stopped);
            }
        }

        private void Failed(Exception error)
        {
            if (_unloaded)
            {
                return;
            }
            _clock.Stop();
            SetState(MediaPluginState.FailedWithError);
            _player.PluginFailed(error);
            if (!_unloaded && !_player.IsRetrying)
            {
                SetState(MediaPluginState.Closed);
            }
        }

        private void Clock_Tick(object sender, EventArgs e)
        {
            var now = DateTime.UtcNow;
            Position += now - _lastTick;
            _lastTick = now;
            var warning = TimeSpan.FromTicks(Math.Min(TimeSpan.FromSeconds(10).Ticks, _duration.Ticks / 10));
            if (!_aboutToEndRaised && _duration - Position <= warning)
            {
                _aboutToEndRaised = true;
                _player.PluginAboutToEnd();
            }
            if (Position >= _duration && !_unloaded && CurrentState == MediaPluginState.Playing)
            {
                Position = _duration;
                _clock.Stop();
                SetState(MediaPluginState.Complete);
                _player.PluginEnded();
            }
        }

        private void SetState(MediaPluginState state)
        {
            if (!_unloaded)
            {
                CurrentState = state;
                _player.PluginStateChanged(state);
            }
        }
    }
}
