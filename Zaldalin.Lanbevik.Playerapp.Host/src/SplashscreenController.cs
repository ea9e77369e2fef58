using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// One splash sequence per application, because all state is static. A second Initialize call
    /// overwrites what a pending timer or CloseSplash relies on.
    /// </summary>
    public static class SplashscreenController
    {
        /// <summary>
        /// T must derive from Control and have a public parameterless constructor, because the core
        /// view is built with Activator and cast. minSplashTime is in milliseconds from this call:
        /// 3000 keeps the splash up at least three seconds.
        /// </summary>
        public static void Initialize<T>(UserControl splashcontrol, int width, int height, WindowState postWindowState, bool initializeOnLoad, double minSplashTime) 
        {
            Width = width;
            Height = height;
            PostWindowState = postWindowState;
            SplashControl = splashcontrol;
            StartTime = DateTime.Now;
            MinSplashTime = StartTime.AddMilliseconds(minSplashTime);
            IsChangeOnLoad = initializeOnLoad;
            CoreScreenType = typeof(T);

            LayoutRoot = Application.Current.RootVisual as Grid;
            if (LayoutRoot == null)
            {
                LayoutRoot = new Grid();
                Application.Current.RootVisual = LayoutRoot;
            }
            LayoutRoot.VerticalAlignment = VerticalAlignment.Stretch;
            LayoutRoot.HorizontalAlignment = HorizontalAlignment.Stretch;

            LayoutRoot.Children.Add(splashcontrol);

            CreateCoreView();
        }

        /// <summary>
        /// Creates the core view, hidden behind the splash screen, after a short delay
        /// </summary>
        private static void CreateCoreView()
        {
            DispatcherTimer coreViewCreator = new DispatcherTimer();
            coreViewCreator.Interval = TimeSpan.FromMilliseconds(500);
            coreViewCreator.Tick += (sender, e) =>
            {
                //Stop listening
                ((DispatcherTimer)sender).Stop();                
                CoreView = (Control)Activator.CreateInstance(CoreScreenType);
                // The core view is added after the splash, so it sits on top in the Grid. It stays
                // invisible and ignores input until CloseSplash reveals it.
                CoreView.Opacity = 0;
                CoreView.IsHitTestVisible = false;
                //When requested, the splash screen closes as soon as the core view has loaded
                if (IsChangeOnLoad)
                    CoreView.Loaded += CoreView_Loaded;
                LayoutRoot.Children.Add(CoreView);
                
            };
            coreViewCreator.Start();
        }

        static void CoreView_Loaded(object sender, RoutedEventArgs e)
        {
            // Without initializeOnLoad nothing here closes the splash, so the caller has to call
            // CloseSplash.
            CloseSplash();
        }

        public static void CloseSplash()
        {
            // Once the splash has been removed, later calls do nothing, so ViewLoaded is raised
            // only once per splash.
            if (LayoutRoot != null && LayoutRoot.Children.Contains(SplashControl))
            {
                if (MinSplashTime < DateTime.Now && CoreView != null)
                {
                    SplashControl.Opacity = 0;
                    LayoutRoot.Children.Remove(SplashControl);
                    CoreView.Opacity = 1;
                    CoreView.IsHitTestVisible = true;

                    if (Application.Current.IsRunningOutOfBrowser)
                    {
                        
                        // The window state only applies out of browser.
                        Application.Current.MainWindow.WindowState = PostWindowState;
                    }
                    RaiseViewLoaded();
                }
                else
                {
                    DispatcherTimer splashCloser = new DispatcherTimer();
                    // Called too early, so retry when the minimum time is reached. Example: called
                    // 1.2 s in with a 3 s minimum, the retry comes after 1.8 s. The clamp covers
                    // the clock passing the deadline, and a call before the core view exists,
                    // which retries until the core view timer has created it.
                    TimeSpan remaining = MinSplashTime - DateTime.Now;
                    splashCloser.Interval = remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
                    splashCloser.Tick += (sender, e) =>
                    {
                        //Stop listening
                        ((DispatcherTimer)sender).Stop();
                        CloseSplash();
                    };
                    splashCloser.Start();
                }
            }
        }

        #region Properties

        static Grid LayoutRoot { get; set; }
        static UserControl SplashControl { get; set; }
        static Control CoreView { get; set; }
        static DateTime StartTime { get; set; }
        static int Width { get; set; }
        static int Height { get; set; }
        static WindowState PostWindowState { get; set; }
        static DateTime MinSplashTime { get; set; }
        static Type CoreScreenType { get; set; }
        static bool IsChangeOnLoad { get; set; }

        #endregion
        #region event ViewLoaded

        // Declare the ViewLoaded event
        public static event RoutedEventHandler ViewLoaded;
        private static void RaiseViewLoaded()
        {
            // If there are any subscribers, then raise the event
            if (ViewLoaded != null)
            {
                // The sender is always null because the controller is static.
                ViewLoaded(null, new RoutedEventArgs());
            }
        }
        #endregion

    }
}
