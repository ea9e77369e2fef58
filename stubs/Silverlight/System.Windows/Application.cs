// Stand-in for the Silverlight runtime (System.Windows): the application object the host creates,
// its start-up and exit events, in- or out-of-browser state, the update check against the version the
// origin holds, the out-of-browser window, and resource streams (the application's own embedded files,
// or a file inside a XAP held in memory).
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public sealed class StartupEventArgs : EventArgs
    {
        public StartupEventArgs(IDictionary<string, string> initParams)
        {
            InitParams = initParams;
        }

        public IDictionary<string, string> InitParams { get; private set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public sealed class CheckAndDownloadUpdateCompletedEventArgs : EventArgs
    {
        internal CheckAndDownloadUpdateCompletedEventArgs(bool updateAvailable, Exception error)
        {
            UpdateAvailable = updateAvailable;
            Error = error;
        }

        public bool UpdateAvailable { get; private set; }
        public Exception Error { get; private set; }
    }

    public enum InstallState
    {
        NotInstalled,
        Installing,
        Installed,
        InstallFailed
    }

    public partial class Application
    {
        /// <summary>
        /// Packages read from streams that cannot seek, kept so that each of their files can be read.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Stream, MemoryStream> _packages = new System.Runtime.CompilerServices.ConditionalWeakTable<Stream, MemoryStream>();

        private UIElement _rootVisual;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            Host = new Interop.SilverlightHost();
            MainWindow = new Window();
            IsRunningOutOfBrowser = StartOutOfBrowser;
            InstallState = StartOutOfBrowser ? InstallState.Installed : InstallState.NotInstalled;
        }

        /// <summary>
        /// Set by the host before it creates the application: whether it runs out of the browser.
        /// </summary>
        internal static bool StartOutOfBrowser { get; set; }

        public static Application Current { get; private set; }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event EventHandler InstallStateChanged;
        public event CheckAndDownloadUpdateCompletedEventHandler CheckAndDownloadUpdateCompleted;

        public ResourceDictionary Resources { get; set; }

        public Interop.SilverlightHost Host { get; private set; }

        public Window MainWindow { get; private set; }

        public bool IsRunningOutOfBrowser { get; internal set; }

        public InstallState InstallState { get; private set; }

        /// <summary>
        /// Set once; the tree under it is loaded (Loaded raised) at once.
        /// </summary>
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                if (_rootVisual != null)
                {
                    throw new InvalidOperationException("RootVisual is already set.");
                }
                _rootVisual = value;
                _rootVisual?.Load();
            }
        }

        /// <summary>
        /// Out of the browser the application is already installed; in it, installing marks it installed.
        /// </summary>
        public bool Install()
        {
            if (InstallState == InstallState.Installed)
            {
                return false;
            }
            InstallState = InstallState.Installed;
            Console.WriteLine("[Install] installed out of the browser");
            Dispatcher.Current.BeginInvoke(() => InstallStateChanged?.Invoke(this, EventArgs.Empty));
            return true;
        }

        /// <summary>
        /// The version of the application that its origin holds, set by the host (the launcher's
        /// --originversion); null when the origin holds the running version.
        /// </summary>
        internal static Version OriginVersion { get; set; }

        /// <summary>
        /// The version an earlier check of this run downloaded (it takes effect at the next start).
        /// </summary>
        private Version _downloadedVersion;

        /// <summary>
        /// Asks the origin, which answers after a second: compares the origin's version with the running
        /// application's (or the one already downloaded) and completes on the dispatcher; an update is
        /// available, and downloaded, when the origin's is newer. With the network off, the check fails.
        /// </summary>
        public void CheckAndDownloadUpdateAsync()
        {
            System.Threading.Tasks.Task.Delay(1000).ContinueWith(t => Dispatcher.Current.BeginInvoke(() =>
            {
                var installed = _downloadedVersion ?? GetType().Assembly.GetName().Version;
                var error = Net.NetworkInformation.NetworkInterface.SwitchedOff ? new Net.WebException("The origin server cannot be reached: the network is off.") : null;
                bool available = error == null && OriginVersion != null && OriginVersion > installed;
                if (available)
                {
                    _downloadedVersion = OriginVersion;
                }
                CheckAndDownloadUpdateCompleted?.Invoke(this, new CheckAndDownloadUpdateCompletedEventArgs(available, error));
            }));
        }

        /// <summary>
        /// The host's start: in or out of the browser, with the InitParams given.
        /// </summary>
        internal void Start(IDictionary<string, string> initParams)
        {
            Host.InitParams = initParams;
            Dispatcher.UnhandledException += (s, e) =>
            {
                UnhandledException?.Invoke(this, e);
                if (!e.Handled)
                {
                    throw e.ExceptionObject;
                }
            };
            Startup?.Invoke(this, new StartupEventArgs(initParams));
        }

        /// <summary>
        /// An exception thrown by the application's code on the UI thread: raises UnhandledException;
        /// true when the application handled it.
        /// </summary>
        internal bool ReportUnhandled(Exception ex)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }

        internal void RaiseExit()
        {
            Exit?.Invoke(this, EventArgs.Empty);
            System.IO.IsolatedStorage.IsolatedStorageSettings.SaveIfLoaded();
        }

        /// <summary>
        /// A file embedded in the application's assemblies, by a relative path or "/Assembly;component/path".
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var stream = ResourceLocator.Open(uriResource, Current?.GetType().Assembly);
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        /// <summary>
        /// A file inside a zip package (a XAP) held by the given resource.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(StreamResourceInfo zipPackageStreamResourceInfo, Uri uriResource)
        {
            var package = zipPackageStreamResourceInfo.Stream;
            if (package.CanSeek)
            {
                package.Position = 0;
            }
            else
            {
                package = _packages.GetValue(package, s =>
                {
                    var buffer = new MemoryStream();
                    s.CopyTo(buffer);
                    return buffer;
                });
            }
            var zip = new ZipArchive(package, ZipArchiveMode.Read, true);
            var entry = zip.GetEntry(uriResource.OriginalString.TrimStart('/'));
            if (entry == null)
            {
                return null;
            }
            var copy = new MemoryStream();
            using (var s = entry.Open())
            {
                s.CopyTo(copy);
            }
            copy.Position = 0;
            return new StreamResourceInfo(copy, zipPackageStreamResourceInfo.ContentType);
        }
    }

    public delegate void CheckAndDownloadUpdateCompletedEventHandler(object sender, CheckAndDownloadUpdateCompletedEventArgs e);

    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }

    public enum WindowResizeEdge
    {
        Left, Right, Top, TopLeft, TopRight, Bottom, BottomLeft, BottomRight
    }

    /// <summary>
    /// The out-of-browser window: size and state kept as values; closing raises the application's Exit.
    /// </summary>
    public sealed class Window : DependencyObject
    {
        public Window()
        {
            Width = 1024;
            Height = 768;
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public WindowState WindowState { get; set; }
        public bool IsClosed { get; private set; }

        public void Close()
        {
            IsClosed = true;
            Application.Current?.RaiseExit();
        }

        public void DragMove()
        {
            Console.WriteLine("[Window] moved by the mouse");
        }

        public void DragResize(WindowResizeEdge resizeEdge)
        {
            Console.WriteLine("[Window] resized by the mouse from the {0} edge", resizeEdge);
        }
    }
}
