/*
 * Sets up and runs a Silverlight application that can run either in the browser or out of the
 * browser. The constructor wires the lifecycle events and applies any saved culture before
 * InitializeComponent. On startup, an in-browser run shows InstallPage. An out-of-browser run
 * shows a language picker the first time and the main screen otherwise. LoadMainScreen starts the
 * splash-driven MainPage and then update checking, which runs at once and every five minutes until
 * a downloaded update is reported. Unhandled exceptions outside a debugger are marked handled and
 * rethrown as JavaScript errors in the host page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zaldalin.Lanbevik.Playerapp.Host.Helpers;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using System.Globalization;
using System.Threading;
using System.IO.IsolatedStorage;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.Resource.LanguageResources;
using System.Windows.Threading;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.isostore;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Browser;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class App : Application
    {
        /// <summary>
        /// The update check timer
        /// </summary>
        private DispatcherTimer _updateCheckTimer = new DispatcherTimer();
        
		/// <summary>
        /// The first name
        /// </summary>
        private string FirstName = string.Empty;
        
		/// <summary>
        /// The last name
        /// </summary>
        private string LastName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;
            // The saved culture is applied before InitializeComponent, so the thread already
            // carries it when App's XAML is loaded. SetLanguage runs again from the
            // language-picker callback once a choice is stored.
            SetLanguage();
            InitializeComponent();
        }

        /// <summary>
        /// Sets the language.
        /// </summary>
        private static void SetLanguage()
        {
            // Only out-of-browser runs read the stored language; in the browser the thread's
            // culture is left as it is.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                // The as cast gives null when the returned value is null or is not an
                // ApplicationLanguage, and then the culture is not changed.
                var lang = CommonMethod.GetValueFromIsolatedMemory(InitializationParameters.LanbevikUserLanguage, IsolatedStorageSettings.ApplicationSettings) as ApplicationLanguage;
                if (lang != null)
                {
                    // CurrentCulture drives formatting and CurrentUICulture drives resource
                    // lookup, so both get the same culture; the CultureInfo constructor throws if
                    // CultureCode is not a recognised culture name.
                    var culture = new CultureInfo(lang.CultureCode);
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
            }
        }

        /// <summary>
        /// Handles the Startup event of the Application control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.StartupEventArgs"/> instance containing the event data.</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Only the downloadimageurl key is read; without init parameters or without that key,
            // DownloadImageUrl keeps whatever value it already had.
            if (e.InitParams != null)
            {
                if (e.InitParams.Keys.Count > 0)
                {
                    if (e.InitParams.Keys.Contains("downloadimageurl"))
                    {
                        InitializationParameters.DownloadImageUrl = e.InitParams["downloadimageurl"].ToString();
                    }
                }
            }
            if (Application.Current.IsRunningOutOfBrowser)
            {
                // Having no stored language is the first-run case, so the InitialConfiguration
                // picker is shown instead of the main screen.
                if (CommonMethod.GetValueFromIsolatedMemory(InitializationParameters.LanbevikUserLanguage, IsolatedStorageSettings.ApplicationSettings) as ApplicationLanguage == null)
                {
                    Grid languageSelectionGrid = new Grid { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
                    var languageSelection = System.Activator.CreateInstance(typeof(InitialConfiguration)) as InitialConfiguration;
                    languageSelectionGrid.Children.Add(languageSelection);
                    // When the picker raises LanguageSet, the newly stored language is applied,
                    // the picker grid is emptied and the main screen is loaded. The cast in the
                    // callback relies on RootVisual still being the Grid assigned below.
                    languageSelection.LanguageSet += new InitialConfiguration.LanguageSetDelegate(() =>
                    {
                        SetLanguage();
                        (Application.Current.RootVisual as System.Windows.Controls.Grid).Children.Clear();
                        this.LoadMainScreen();
                    });
             

                    // The brush runs vertically from top (0.5,0) to bottom (0.5,1), with the
                    // lighter gray (103) at both ends and the darker gray (55) at the middle.
                    var linearGradientBrush = new LinearGradientBrush();
                    linearGradientBrush.EndPoint = new Point(0.5, 1);
                    linearGradientBrush.StartPoint = new Point(0.5, 0);
                    linearGradientBrush.GradientStops = new GradientStopCollection();
                    linearGradientBrush.GradientStops.Add(new GradientStop { Color = Color.FromArgb(255, 103, 103, 103), Offset = 0 });
                    linearGradientBrush.GradientStops.Add(new GradientStop { Color = Color.FromArgb(255, 55, 55, 55), Offset = 0.5 });
                    linearGradientBrush.GradientStops.Add(new GradientStop { Color = Color.FromArgb(255, 103, 103, 103), Offset = 1 });
                    languageSelectionGrid.Background = linearGradientBrush;

                    // Silverlight allows RootVisual to be assigned only once, which is why the
                    // LanguageSet callback clears this grid's children instead of setting a new
                    // root.
                    this.RootVisual = languageSelectionGrid;
                    
                    MainWindow.WindowState = System.Windows.WindowState.Maximized;
                }
                else
                    LoadMainScreen();
            }
            else
                this.RootVisual = new InstallPage(e);
            // Marking right-button presses as handled keeps Silverlight's built-in context menu
            // from opening over the application.
            this.RootVisual.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(RootVisual_MouseRightButtonDown);

        }
        /// <summary>
        /// Loads the main screen.
        /// </summary>
        public void LoadMainScreen()
        {
            try
            {
                 
                MainWindow.WindowState = System.Windows.WindowState.Maximized;
                // The splash controller is given the Splash view, MainPage as the page type, and
                // the main window's current width and height converted to int.
                SplashscreenController.Initialize<MainPage>(new Splash(), Convert.ToInt32(Application.Current.MainWindow.Width), Convert.ToInt32(Application.Current.MainWindow.Height), System.Windows.WindowState.Maximized, true, 0.0);
                // A runtime with major version 5 or later goes straight to update checking; an
                // older runtime first gets a prompt.
                if (Environment.Version.Major >= 5)
                {
                    UpdateApplication();
                }
                else
                {
                    // Message to update Silverlight
                    DispatcherTimer _DispatcherTimerMessage = new DispatcherTimer();
                    // The prompt is deferred through a 100 ms timer that stops itself on its first
                    // tick, so it shows once, after the current loading code returns.
                    _DispatcherTimerMessage.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    _DispatcherTimerMessage.Tick += delegate(object send, EventArgs arg)
                    {
                        _DispatcherTimerMessage.Stop();
                        // OK opens the download page in a new browser target and closes the window
                        // a second later; Cancel goes on to update checking as a newer runtime
                        // would.
                        if (MessageBox.Show(ApplicationStrings.SilverlightInstalledVersionText, ApplicationStrings.UpdateSilverlightText, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            var silverLightDownload = new NavigationHyperlink { NavigateUri = new Uri("http://www.microsoft.com/getsilverlight/get-started/install/default.aspx"), TargetName = "_blank" };
                            silverLightDownload.ClickMe();
                            DispatcherTimer _DispatcherTimerHyperLink = new DispatcherTimer();
                            _DispatcherTimerHyperLink.Interval = new TimeSpan(0, 0, 1);
                            _DispatcherTimerHyperLink.Tick += delegate(object sen, EventArgs args)
                            {
                                _DispatcherTimerHyperLink.Stop();
                                Application.Current.MainWindow.Close();
                            };
                            _DispatcherTimerHyperLink.Start();
                        }
                        else
                        {
                            this.UpdateApplication();
                        }
                    };
                    _DispatcherTimerMessage.Start();
                }
            }
            catch (Exception)
            {
                // Any exception while loading the main screen shows a generic error message and
                // closes the main window.
                MessageBox.Show(ApplicationStrings.ErrorLaunchingApplicationText);
                Application.Current.MainWindow.Close();
            }
        }
        /// <summary>
        /// Checks and downloads update automatically when new version is found.
        /// </summary>
        private void UpdateApplication()
        {
            // Adding Auto Update
            Application.Current.CheckAndDownloadUpdateCompleted += new CheckAndDownloadUpdateCompletedEventHandler(this.CheckAndDownloadUpdateCompletedLanbevik);
            // CheckAndDownloadUpdateAsync both checks for a newer version and downloads it. The
            // completion handler sees UpdateAvailable as true only after that download has
            // finished.
            Application.Current.CheckAndDownloadUpdateAsync();
                        
            // After this first check, the timer repeats the check every five minutes until the
            // handler stops it.
            _updateCheckTimer.Interval = new TimeSpan(0, 5, 0);
            _updateCheckTimer.Tick += new EventHandler(this._updateCheckTimer_Tick);
            _updateCheckTimer.Start();
        }

        /// <summary>
        /// Handles the Tick event of the _updateCheckTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _updateCheckTimer_Tick(object sender, EventArgs e)
        {
            Application.Current.CheckAndDownloadUpdateAsync();
        }
 

        /// <summary>
        /// Handles the MouseRightButtonDown event of the RootVisual control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        void RootVisual_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Checks the download update completed lanbevik.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.CheckAndDownloadUpdateCompletedEventArgs"/> instance containing the event data.</param>
        void CheckAndDownloadUpdateCompletedLanbevik(object sender, CheckAndDownloadUpdateCompletedEventArgs e)
        {
            // A failed check is ignored, and the timer stays running, so the next tick tries
            // again.
            if (e.Error == null)
            {
                if (e.UpdateAvailable)
                {
                    // Periodic checks stop once an update is found, so the user is prompted only
                    // once.
                    _updateCheckTimer.Stop();
                    MessageBoxResult result;
                    if (InitializationParameters.ShowCancelButtonAppUpdatePopup)
                    {
                        result = MessageBox.Show(ApplicationStrings.ApplicationUpdateOkCancelMessageText, ApplicationStrings.ApplicationUpdatedText, MessageBoxButton.OKCancel);
                        
                    }
                    else
                    {
                        result = MessageBox.Show(ApplicationStrings.ApplicationUpdateOkMessageText, ApplicationStrings.ApplicationUpdatedText, MessageBoxButton.OK);
                    }
                    if (result == MessageBoxResult.OK)
                    {
                        // An out-of-browser Silverlight app applies a downloaded update on its
                        // next start, so OK closes the window to get there.
                        Application.Current.MainWindow.Close();
                    }

                    // The deletion of firstRun.xml from the application store depends only on
                    // IsShowAddtoLibraryAfterUpdate, whatever the user answered, and it runs after
                    // the close request.
                    if (InitializationParameters.IsShowAddtoLibraryAfterUpdate)
                    {
                        if (IsoStoreManager.FileExists("firstRun.xml", IsoStoreManager.StoreType.AppStore))
                        {
                            IsoStoreManager.DeleteFile("firstRun.xml", IsoStoreManager.StoreType.AppStore);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Exit event of the Application control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Application_Exit(object sender, EventArgs e)
        { }

        /// <summary>
        /// Handles the UnhandledException event of the Application control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.ApplicationUnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With a debugger attached, the exception is left unhandled so the debugger breaks on
            // it; otherwise the application keeps running.
            if (!Debugger.IsAttached)
            {
                e.Handled = true;
                // The report is posted to the dispatcher to run later rather than inline in the
                // event handler.
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    this.ReportErrorToDOM(e);
                });
            }
        }
      
        /// <summary>
        /// Reports the error to DOM.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.ApplicationUnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                var errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Doubling backslashes, turning double quotes into single quotes and CRLF into a
                // literal \n keeps the text inside a double-quoted JavaScript string. For example,
                // a "b" CRLF c\d becomes a 'b'\nc\\d; a lone LF is left as it is.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", "\\n");
                // The evaluated script throws in the page, so the error surfaces in the browser.
                // Any exception from building or evaluating the script is swallowed by the empty
                // catch.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            { }
        }
    }
}
