/*
 * Controls background ("silent") downloads, the notification queue and the sign-in and sign-up
 * forms for the player page. Silent downloads are paused while the current item is still
 * streaming. They resume once its buffering reaches 1, or when no manual downloads remain, and
 * only if the saved user options allow it. Notifications sit in a first-in-first-out list whose
 * head is the one on screen; hiding it removes the head and shows the next. Sign-in and sign-up
 * post form fields through RequestsService and race the reply against a DispatcherTimer. Two
 * closure flags make sure only one of them reports the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.Resource;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Solsavan.CustomTreeView;
using Microsoft.SilverlightMediaFramework.Plugins;
using System.Windows.Threading;
using static Zaldalin.Solsavan.DownloadManager.DownloadableContent;
using Zaldalin.Lanbevik.Playerapp.Host.Helpers;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Enums;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using System.Windows.Media.Imaging;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// Represents the UserControl which contains the Lanbevik player app.
    /// </summary>
    public partial class MainPage : UserControl, ILogReporter
    {
        /// <summary>
        /// Reads the AllowDownloadSong flag from the user options saved in Settings when that key
        /// exists, otherwise from InitializationParameters.LanbevikUserOptions, so a user who never
        /// saved options gets the default value.
        /// </summary>
        private bool GetSilentDownloadingPermission()
        {
            bool permission = true;
            // This fresh instance is always replaced by one of the two branches below.
            InitializationParameters.LanbevikOptions userOptions = new InitializationParameters.LanbevikOptions();
            if (Settings.Contains(InitializationParameters.LanbevikUserOptionsSaved))
                userOptions = (InitializationParameters.LanbevikOptions)CommonMethod.GetValueFromIsolatedMemory(InitializationParameters.LanbevikUserOptionsSaved, Settings);
            else
                userOptions = InitializationParameters.LanbevikUserOptions;
            permission = userOptions.LanbevikUserSettings.AllowDownloadSong;
            return permission;
        }
        /// <summary>
        /// Pauses every download with the AutomaticPause reason and updates the status line to
        /// match what is left.
        /// </summary>
        private void PauseSilentDownloads()
        {
            try
            {
                DoLog(new LogInfo("Pause Silent Downloading.", "PauseDownloads", LogInfo.LogType.Info));
                // The pause type is AutomaticPause, and ResumeSilentDownloads resumes with the
                // same type.
                ctrlDownloader.PauseAllDownloadFiles(DownloadPauseType.AutomaticPause);

                // The "paused" text is only shown when at least one silent download is still
                // queued; otherwise the status line is cleared.
                if (GetSilentDownloadsCount() > 0)
                    txtDownloadStatus.Text = "|  " + LanguageResources.ApplicationStrings.StreamingDownloadspausedText;
                else
                    txtDownloadStatus.Text = string.Empty;
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "PauseDownloads", LogInfo.LogType.Error, "Exception while pausing Silent Download"));
            }
        }
        /// <summary>
        /// When isCheckManualDownloadCount is true, the manual-download check is skipped. Example:
        /// with 2 silent and 1 manual download, a default call pauses, while a call with true goes
        /// on to the streaming and permission checks.
        /// </summary>
        private void ResumeSilentDownloads(bool isCheckManualDownloadCount = false)
        {
            try
            {
                //Check if any silent download is remained then Resume else do not
                if (GetSilentDownloadsCount() > 0)
                {
                    //If Manual downloading remained then dont Resume silent Download
                    //Resume only if manual downloading is zero or function is called to skip this check
                    if (GetManualDownloadsCount() <= 0 || isCheckManualDownloadCount)
                    {
                        //Keep silent downloads paused while the current file is still streamed and its download is not completed.
                        if (ctrlPlayer.Player.CurrentPlaylistItem != null && !_currentFileDownloadingCompleted
                            && !ctrlPlayer.Player.CurrentPlaylistItem.IsOffline
                            && string.IsNullOrEmpty(ctrlPlayer.Player.CurrentPlaylistItem.LocalFilePath))
                        {
                            // While the current item is streamed from the network, has no local
                            // file and is not fully buffered, silent downloads stay paused so they
                            // do not compete with playback.
                            PauseSilentDownloads();
                        }
                        else
                        {
                            // Permission is read on every resume, so a change to the saved options
                            // takes effect the next time downloads would resume.
                            var permission = GetSilentDownloadingPermission();
                            if (permission)
                            {
                                DoLog(new LogInfo("Resume Silent Downloading.", "ResumeDownloads", LogInfo.LogType.Info));
                                // Resuming with AutomaticPause matches the type used in
                                // PauseSilentDownloads.
                                ctrlDownloader.ResumeAllDownloadFiles(DownloadPauseType.AutomaticPause);
                                // After resuming paused files, DownloadSilentFiles is also asked
                                // to process the silent downloads.
                                ctrlDownloader.DownloadSilentFiles();
                                // The count is read again after resuming, so the status text
                                // reflects what is still active.
                                if (GetSilentDownloadsCount() > 0)
                                    txtDownloadStatus.Text = "|  " + LanguageResources.ApplicationStrings.StreamingDownloadsinprogressText;
                                else
                                    txtDownloadStatus.Text = string.Empty;
                            }
                            else
                            {
                                // Downloads stay in whatever paused state they were in; only a log
                                // entry is written.
                                DoLog(new LogInfo("Downloading will not resume because of permission not guaranted.", "ResumeDownloads", LogInfo.LogType.Info));
                            }
                        }
                    }
                    else
                    {
                        //Pause all downloads
                        PauseSilentDownloads();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so a failed resume never reaches the
                // caller or the player event.
                DoLog(new LogInfo(ex, "ResumeDownloads", LogInfo.LogType.Error, "Exception while Resumeing Silent Downloading"));
            }
        }

        /// <summary>
        /// Only a progress value of exactly 1 counts; any other value is ignored.
        /// </summary>
        void Player_OnDownloadProgressChanged(IMediaPlugin iMediaPlugin, double progress)
        {
            if (progress == 1)
            {
                DoLog(new LogInfo("Buffering completed.", "Player_OnDownloadProgressChanged", LogInfo.LogType.Info));
                // Setting this flag lifts the streaming condition in ResumeSilentDownloads, so the
                // resume call below can actually proceed.
                _currentFileDownloadingCompleted = true;
                //Resume downloading as one file has been downloaded completely.
                ResumeSilentDownloads();
            }
        }

        /// <summary>
        /// Silent and manual downloads both live in _activeDownloads and are told apart only by
        /// IsDownloading: true is silent, false is manual.
        /// </summary>
        private int GetSilentDownloadsCount()
        {
            //Returns the count of the download objects with IsDownloading property as true, means only the silent downloaded files by not the manual one which have IsDownloading property false.
            return _activeDownloads.Where(item => item.IsDownloading).Count();
        }
        /// <summary>
        /// Returns a new list of the silent entries; changing it does not change _activeDownloads.
        /// </summary>
        private List<ActiveDownload> GetSilentDownloads()
        {
            return _activeDownloads.Where(item => item.IsDownloading).ToList();
        }

        /// <summary>
        /// This count decides in ResumeSilentDownloads whether silent downloads may resume; any
        /// value above zero keeps them paused.
        /// </summary>
        private int GetManualDownloadsCount()
        {
            return _activeDownloads.Where(item => !item.IsDownloading).Count();
        }

        /// <summary>
        /// Returns a new list of the manual entries (IsDownloading false).
        /// </summary>
        private List<ActiveDownload> GetManualDownloads()
        {
            return _activeDownloads.Where(item => !item.IsDownloading).ToList();
        }
 

        /// <summary>
        /// The OK button only acts for the two yes/no download notification types; for every type
        /// the message is then hidden and the queue advances.
        /// </summary>
        private void btnOkMessage_Click(object sender, RoutedEventArgs e)
        {
            if (_lastNotification != null)
            {
                if (_lastNotification.MessageType == LanbevikNotificationType.YesNoDownloadMediaWithAds || _lastNotification.MessageType == LanbevikNotificationType.YesNoDownloadMediaNoAds)
                {
                    // For these notification types MessageObject is cast to DownloadableItem, so
                    // it must hold one.
                    if (_lastNotification.MessageObject != null)
                    {
                        DownloadableItem downloadable = (DownloadableItem)_lastNotification.MessageObject;
                        //Just to remember, if File is available in system library then it might be in persited downloads also. So its record should be removed from Persistant Downloads playlist.

                        string path = _playlistService.CheckIfItemExistsByDownloadUrl(InitializationParameters.SystemPlaylistPath, downloadable.PlayItem);
                        // The item is only queued when it is absent from the persisted downloads
                        // list or the notification is the no-ads variant, and it is also found in
                        // the system playlist.
                        if (string.IsNullOrEmpty(_playlistService.CheckIfItemExistsByDownloadUrl(InitializationParameters.PersistedDownloadsFilePath, downloadable.PlayItem)) || _lastNotification.MessageType == LanbevikNotificationType.YesNoDownloadMediaNoAds)
                        {
                            if (!string.IsNullOrEmpty(path))
                            {
                                // The path found in the system playlist becomes the item's local
                                // file before it is queued, so the download list points at that
                                // file.
                                downloadable.PlayItem.LocalFilePath = path;
                                AddFileToDownloadList(downloadable);
                            }
                        }
                    }
                }
            }
            // Runs whether or not a download was queued, so the queue always moves on.
            HideMessages();
        }

        private void btnCancelMessage_Click(object sender, RoutedEventArgs e)
        {
            // Cancel never queues anything; it only hides the current message and shows the next
            // one.
            HideMessages();

        }
        /// <summary>
        /// A null notification is ignored. Example: with one message on screen, a second Add makes
        /// Count 2, so it waits until HideMessages removes the first.
        /// </summary>
        private void AddNewNotification(Notification notification)
        {
            if (notification != null)
            {
                //Add Notification to the list.
                _notifications.Add(notification);
                //If this is only one notification, then show it. Otherwise kept it in queue for later display.
                if (_notifications.Count == 1)
                {
                    // Only the first entry starts the display; later entries are shown one by one
                    // as ShowNextNotification removes the head.
                    ShowMessageNotification();
                }
            }
        }
        /// <summary>
        /// Shows the head of _notifications without removing it; it stays at index 0 until
        /// ShowNextNotification removes it.
        /// </summary>
        private void ShowMessageNotification()
        {
            Notification currentNotification;
            if (_notifications.Count > 0)
                currentNotification = _notifications.FirstOrDefault();
            else
                currentNotification = null;
            if (currentNotification != null)
            {
                try
                {
                    // _lastNotification always refers to the notification on screen;
                    // btnOkMessage_Click reads it to decide what OK does.
                    _lastNotification = null;
                    _lastNotification = currentNotification;
                    spNotification.Visibility = System.Windows.Visibility.Visible;
                    MessageText.Text = currentNotification.MessageText;

                    // Each notification sets its own button visibility and captions. The sign-in
                    // errors below, for example, show only OK and collapse Cancel.
                    btnCancelMessage.Visibility = currentNotification.CancelButtonVisibility;
                    btnOkMessage.Visibility = currentNotification.OkButtonVisibility;

                    btnOkMessage.Content = currentNotification.OkButtonText;
                    btnCancelMessage.Content = currentNotification.CancelButtonText;

                    // Starts the message timer together with the show animation; HideMessages
                    // stops it.
                    _messageTimer.Start();
                    NotificationShow.Begin();
                }
                catch (Exception ex)
                {
                    // If setting up the display throws, the entry is dropped and the next queued
                    // one is tried, so one bad notification cannot block the queue.
                    _lastNotification = null;
                    DoLog(new LogInfo(ex, "ShowMessageNotification", LogInfo.LogType.Error, ""));
                    spNotification.Visibility = Visibility.Collapsed;
                    // ShowNextNotification removes the failed head before showing the next entry.
                    ShowNextNotification();
                }

            }
        }
        /// <summary>
        /// Its (object, EventArgs) signature lets it be attached as an event handler that hides the
        /// current message.
        /// </summary>
        private void HideMessageNotification(object sender, EventArgs e)
        {
            HideMessages();
        }
        private void HideMessages()
        {
            // Hides the current message: starts the hide animation, stops the timer, clears
            // _lastNotification and advances the queue.
            NotificationHide.Begin();
            _messageTimer.Stop();
            // Clearing this before advancing ensures a later OK click cannot act on a message that
            // is already gone.
            _lastNotification = null;
            ShowNextNotification();
        }
        /// <summary>
        /// Removes the head, which is the notification just shown, and displays the new head if one
        /// is left. Example: with three queued, one call leaves two and shows the next.
        /// </summary>
        private void ShowNextNotification()
        {
            if (_notifications.Count > 0)
            {
                // The head is removed only here, never when it is shown, so the on-screen message
                // stays at index 0.
                _notifications.RemoveAt(0);

            }
            if (_notifications.Count > 0)
            {
                ShowMessageNotification();
            }
        }

        /// <summary>
        /// Resets all four forms before switching to the sign-in view, so no earlier input or
        /// validation state carries over.
        /// </summary>
        private void ShowSigninPage(bool isShowNewText = false)
        {
            ClearSignInForm();
            ClearSignUpForm();
            ClearForgetPasswordForm();
            ClearInvitationCodeForm();
            SwitchTo(new TreeItem { NodeType = TreeItem.Type.SignIn });
            txtSigninUsername.Focus();

            // Once an invitation code has been required, the sign-up area keeps showing the
            // invitation grid.
            if (_isInvitationCodeRequired)
                SwitchSignUpInvitation(false);
            if (isShowNewText)
            {


                // A finished trial uses its own text; otherwise ReminingDays is formatted into the
                // welcome text. Without a trial response, the header keeps whatever text it
                // already had.
                if (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.Finish)
                {
                    txtLoginHeader1.Text = LanguageResources.ApplicationStrings.WelcometoLanbevikTextToLoginFinish;
                }
                else if (trialPeriodResponse != null)
                {
                    txtLoginHeader1.Text = string.Format(LanguageResources.ApplicationStrings.WelcometoLanbevikTextToLogin, trialPeriodResponse.ReminingDays);
                }
                txtLoginHeader1.Visibility = System.Windows.Visibility.Visible;
                // With the extra header line shown, the header loses its 40-pixel bottom margin
                // and the background moves down from 105 to 125 pixels.
                txtLoginHeader.Margin = new Thickness(10, 10, 10, 0);
                loginBackground.Margin = new Thickness(0, 125, 0, 0);
            }
            else
            {
                loginBackground.Margin = new Thickness(0, 105, 0, 0);
                txtLoginHeader.Margin = new Thickness(10, 10, 10, 40);
                txtLoginHeader1.Visibility = System.Windows.Visibility.Collapsed;

            }
        }
        /// <summary>
        /// Toggles the sign-up area between the sign-up grid and the invitation grid.
        /// </summary>
        private void SwitchSignUpInvitation(bool isSignUp)
        {
            if (isSignUp)
            {
                GridSignup.Visibility = System.Windows.Visibility.Visible;
                GridSignupInvitation.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Only the invitation branch sets this flag, and nothing shown here sets it back
                // to false, so ShowSigninPage keeps opening the invitation grid.
                _isInvitationCodeRequired = true;
                GridSignup.Visibility = System.Windows.Visibility.Collapsed;
                GridSignupInvitation.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// On Mac OS X the switch to the browser view is delayed by one second with a one-shot
        /// timer; on other platforms it happens at once.
        /// </summary>
        private void SwitchToBrowser()
        {
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                var loadPageTimer = new DispatcherTimer();
                loadPageTimer.Interval = new TimeSpan(0, 0, 1);
                loadPageTimer.Tick += (sender, args) =>
                {
                    // The timer is stopped on its first tick, so the switch happens only once.
                    loadPageTimer.Stop();
                    SwitchTo(_browserTreeItem);
                };
                loadPageTimer.Start();
            }
            else
                SwitchTo(_browserTreeItem);
        }

        /// <summary>
        /// If the country flag image fails to load, the image is cleared and hidden rather than
        /// left as a broken picture.
        /// </summary>
        private void Flag_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Flag.Source = null;
            Flag.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The button and Enter in the username box both go through ProcessSignIn.
        /// </summary>
        private void btnSignin_Click(object sender, RoutedEventArgs e)
        {
            ProcessSignIn();
        }

        private void txtSigninUsername_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                ProcessSignIn();
        }

        /// <summary>
        /// Validates the form, then posts it if online. A 60-second timer and the request callback
        /// race each other, and two local flags captured by both closures make sure only one of
        /// them reports the outcome.
        /// </summary>
        private void ProcessSignIn()
        {
            DoLog(new LogInfo("Initializing SignIn", "btnSignin_Click", LogInfo.LogType.Info));

            // Clears the forgotten-password form before any sign-in attempt.
            ClearForgetPasswordForm();
            if (ValidateSignIn())
            {
                DoLog(new LogInfo("Parameters Validated", "btnSignin_Click", LogInfo.LogType.Info));
                if (IsOnline)
                {
                    // _isResponseRecieved is set by the first callback; _isProcessResponse turns
                    // false once either the timeout or the response has been handled.
                    bool _isResponseRecieved = false;
                    bool _isProcessResponse = true;
                    DoLog(new LogInfo("Network is connected", "btnSignin_Click", LogInfo.LogType.Info));
                    // Build the dictionary of POST parameters
                    var postParameters = new Dictionary<string, string>();
                    // Each value is trimmed and escaped with Uri.EscapeDataString before posting.
                    postParameters.Add("username", Uri.EscapeDataString(txtSigninUsername.Text.Trim()));
                    postParameters.Add("password", Uri.EscapeDataString(txtSigninPassword.Password.Trim()));
                    // IsChecked is a nullable bool, so its ToString gives "True" or "False", or an
                    // empty string when it is null.
                    postParameters.Add("isRemember", Uri.EscapeDataString(chkBoxSigninRemember.IsChecked.ToString()));

                    //Set timmer
                    DispatcherTimer _dispatcherTimer = new DispatcherTimer();
                    _dispatcherTimer.Interval = new TimeSpan(0, 0, 60);
                    _dispatcherTimer.Tick += delegate(object start_s, EventArgs start_e)
                    {
                        // The timeout only acts if no response has arrived and nothing has handled
                        // the outcome yet; otherwise it just stops itself.
                        if (!_isResponseRecieved && _isProcessResponse)
                        {
                            _isProcessResponse = false;
                            DoLog(new LogInfo("Response time war exceeded", "btnSignin_Click", LogInfo.LogType.Info));
                            HideSigninBusyIndicator();
                            // Only an OK button is shown (Cancel collapsed), so the user can only
                            // dismiss the message.
                            Notification notification = new Notification(LanguageResources.ApplicationStrings.ErrorSigninTimeout, LanbevikNotificationType.Error, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                            AddNewNotification(notification);
                        }
                        _dispatcherTimer.Stop();
                    };
                    _dispatcherTimer.Start();

                    RequestsService requestsService = new RequestsService();
                    // The callback stops the timer the first time it runs, so the timeout cannot
                    // fire after a response.
                    requestsService.PostResponseCompleted += delegate(object req_s, PostGetRequestCompletedEventArgs req_e)
                    {
                        if (!_isResponseRecieved)
                        {
                            _isResponseRecieved = true;
                            _dispatcherTimer.Stop();
                        }
                        // An error whose message lacks a fixed substring is reported like a
                        // timeout and the callback returns. An error whose message contains it
                        // falls to the else below, which pairs with the inner if, and the result
                        // is still parsed.
                        if (req_e.Error != null)
                            if (!req_e.Error.Message.Contains("axaktis"))
                            {
                                // The error is reported only if the timeout has not already shown
                                // its own notification.
                                if (_isProcessResponse)
                                {
                                    _isProcessResponse = false;
                                    DoLog(new LogInfo("Response time war exceeded", "btnSignin_Click", LogInfo.LogType.Info));
                                    HideSigninBusyIndicator();
                                    Notification notification = new Notification(LanguageResources.ApplicationStrings.ErrorSigninTimeout, LanbevikNotificationType.Error, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                                    AddNewNotification(notification);
                                }
                                return;
                            }
                            else
                            {
                                ProcessSignInResponse(req_e.Result);
                                _isProcessResponse = false;
                            }
                        // A successful reply hides the busy indicator before parsing, so error
                        // summaries and view switches done by ProcessSignInResponse are not hidden
                        // behind it.
                        if (req_e.Error == null)
                        {
                            HideSigninBusyIndicator();
                            ProcessSignInResponse(req_e.Result);
                            _isProcessResponse = false;
                        }
                    };
                    // The request address has InitializationParameters.Source and MachineId
                    // appended directly.
                    requestsService.Post("https://accounts.example/SignInUserAction.do?ver=VS.2013.08.07.002&action=processSignIn" + InitializationParameters.Source + InitializationParameters.MachineId, postParameters);
                    // The busy indicator is shown after the post is started; both the timeout and
                    // the response hide it.
                    ShowSigninBusyIndicator(LanguageResources.ApplicationStrings.SigninProgressText);
                }
                else
                {
                    DoLog(new LogInfo("Network is not connected", "btnSignin_Click", LogInfo.LogType.Info));
                    Notification notification = new Notification(LanguageResources.ApplicationStrings.UnabletoConnectInternetText, LanbevikNotificationType.Error, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                    // When offline, no request is made; the user only gets a connection error
                    // through the notification queue.
                    AddNewNotification(notification);
                }
            }
            else
            {
                // ValidateSignIn adds a LineBreak after every message, so removing the last inline
                // drops the trailing break. Example: both fields blank gives four inlines, and
                // three remain.
                textBlockSigninErrorSummary.Inlines.RemoveAt(textBlockSigninErrorSummary.Inlines.Count - 1);
                SigninErrorSummary.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Clears the validation state of all four forms first, so only the current sign-in errors
        /// are shown.
        /// </summary>
        private bool ValidateSignIn()
        {
            bool validated = true;
            ClearForgetPasswordValidation();
            ClearSignInValidation();
            ClearSignUpValidation();
            ClearInvitationCodeValidation();

            // The summary text is emptied, so the messages below start a fresh list each time.
            textBlockSigninErrorSummary.Text = string.Empty;

            // A username made only of spaces counts as blank because it is trimmed first.
            if (string.IsNullOrEmpty(txtSigninUsername.Text.Trim()))
            {
                txtSigninUsername.SetValidation(string.Empty);
                txtSigninUsername.RaiseValidationError();
                validated = false;
                textBlockSigninErrorSummary.Inlines.Add(LanguageResources.ApplicationStrings.BlankUsernnameText);
                // Each message is followed by a LineBreak; ProcessSignIn removes the last one when
                // validation fails.
                textBlockSigninErrorSummary.Inlines.Add(new LineBreak());
            }

            // Both fields are always checked, so both errors can be listed at once.
            if (string.IsNullOrEmpty(txtSigninPassword.Password.Trim()))
            {
                txtSigninPassword.SetValidation(string.Empty);
                txtSigninPassword.RaiseValidationError();
                validated = false;
                textBlockSigninErrorSummary.Inlines.Add(LanguageResources.ApplicationStrings.BlankPasswordText);
                textBlockSigninErrorSummary.Inlines.Add(new LineBreak());
            }
            return validated;
        }
        /// <summary>
        /// Hides the error summary and clears the error marks on both fields.
        /// </summary>
        private void ClearSignInValidation()
        {
            SigninErrorSummary.Visibility = System.Windows.Visibility.Collapsed;
            txtSigninUsername.ClearValidationError();
            txtSigninPassword.ClearValidationError();
        }
        /// <summary>
        /// Empties the fields and unticks Remember as well as clearing validation.
        /// </summary>
        private void ClearSignInForm()
        {
            ClearSignInValidation();
            // Clear textboxes
            txtSigninUsername.Text = string.Empty;
            txtSigninPassword.Password = string.Empty;
            chkBoxSigninRemember.IsChecked = false;
        }

        /// <summary>
        /// Parses the reply and applies it to the page. Success signs the user in and moves to a
        /// page; Fail shows the reason. Any other status does nothing, and exceptions are only
        /// logged.
        /// </summary>
        private void ProcessSignInResponse(string response)
        {
            try
            {
                SignInResponse responseObject = _cmdParsingService.ParseSigninResponse(response);
                if (responseObject.Status == SignInResponse.SignInResponseStatus.Success)
                {
                    // On success the sign-up reminder is hidden, My Lanbevik is made visible and
                    // the stored trial response is dropped.
                    SignUpReminder.Visibility = System.Windows.Visibility.Collapsed;
                    isVisibleMyLanbevik = true;
                    trialPeriodResponse = null;
                    // With `?? false`, a null IsInvitationRequired matches neither branch, so the
                    // invitation grid stays as it was.
                    if (responseObject.IsInvitationRequired ?? false)
                        SwitchSignUpInvitation(false);
                    else if (!responseObject.IsInvitationRequired ?? false)
                        SwitchSignUpInvitation(true);
                    // The flag image is loaded from an absolute URI. The whole response is kept in
                    // Tag, and Flag_ImageFailed hides the image if it fails to load.
                    if (responseObject.FlagImageUrl != null)
                    {
                        Flag.Visibility = System.Windows.Visibility.Visible;
                        Flag.Source = new BitmapImage(new Uri(responseObject.FlagImageUrl.ToString(), UriKind.Absolute));
                        System.Windows.Controls.ToolTipService.SetToolTip(Flag, responseObject.CountryDisplayName);
                        System.Windows.Controls.ToolTipService.SetPlacement(Flag, System.Windows.Controls.Primitives.PlacementMode.Left);
                        Flag.Tag = responseObject;
                    }
                    // The authentication state is switched with the AuthId and Username from the
                    // reply before any navigation happens.
                    SwitchAuthenticationStates(true, responseObject.AuthId, responseObject.Username);
                    SignUpCompleted();
                    // Navigation priority: a redirect URL from the server comes first, then Mac OS
                    // X always goes to search home, then the last visited link, and otherwise
                    // search home.
                    if (responseObject.RedirectUrl != null)
                    {
                        LoadPage(responseObject.RedirectUrl.AbsoluteUri);
                        // The page load starts first; on Mac OS X the switch to the browser view
                        // then comes one second later.
                        SwitchToBrowser();
                    }
                    else if (Environment.OSVersion.Platform == PlatformID.MacOSX)
                    {
                        SearchHomeClick();
                    }
                    else
                    {
                        //open last opned page 
                        if (PreviousPageUrl != null && PreviousLink != null)
                        {
                            // A previous link of type Search returns to search home instead of
                            // loading its URL.
                            if (PreviousLink.Type == InitializationParameters.LinkType.Search)
                                SearchHomeClick();
                            else
                            {
                                // PreviousPageUrl is rebuilt from PreviousLink.Url, so the page
                                // loaded is the one the link names.
                                var url = new Uri(PreviousLink.Url);
                                PreviousPageUrl = url;
                                SwitchToBrowser();
                                LoadPage(PreviousPageUrl.AbsoluteUri);
                            }
                        }
                        else
                            SearchHomeClick();
                    }
                }
                else if (responseObject.Status == SignInResponse.SignInResponseStatus.Fail)
                {
                    // With `?? false`, a null IsAvailable does not count as unavailable and falls
                    // through to the checks below.
                    if (!responseObject.IsAvailable ?? false)
                    {
                        // When the service is not available, the not-available grid replaces the
                        // available one and no error message is added.
                        GridNotAvailable.Visibility = System.Windows.Visibility.Visible;
                        GridAvailable.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (responseObject.IsInvitationRequired ?? false)
                    {
                        // The server's error message is appended to the summary inlines, and the
                        // invitation grid is shown.
                        textBlockSigninErrorSummary.Inlines.Add(responseObject.ErrorMessage);
                        SigninErrorSummary.Visibility = System.Windows.Visibility.Visible;
                        SwitchSignUpInvitation(false);
                    }
                    else if (!responseObject.IsInvitationRequired ?? false)
                    {
                        // Same error display, but the sign-up grid is shown instead of the
                        // invitation grid.
                        textBlockSigninErrorSummary.Inlines.Add(responseObject.ErrorMessage);
                        SigninErrorSummary.Visibility = System.Windows.Visibility.Visible;
                        SwitchSignUpInvitation(true);
                    }
                    else
                    {
                        // When IsInvitationRequired is null, only the error message is shown and
                        // the sign-up area is left as it was.
                        textBlockSigninErrorSummary.Inlines.Add(responseObject.ErrorMessage);
                        SigninErrorSummary.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception text is logged; the user gets no notification.
                DoLog(new LogInfo(ex.ToString(), "ProcessSignIn", LogInfo.LogType.Error));
            }
       }



        /// <summary>
        /// Sign-in and sign-up share this one busy indicator.
        /// </summary>
        private void ShowSigninBusyIndicator(string message)
        {
            ctrlSigninBusyIndicator.IsBusy = true;
            ctrlSigninBusyIndicator.BusyContent = message;
        }
        private void HideSigninBusyIndicator()
        {
            ctrlSigninBusyIndicator.IsBusy = false;
            ctrlSigninBusyIndicator.BusyContent = string.Empty;
        }

        /// <summary>
        /// The sign-up button and Enter in the sign-up username box both go through ProcessSignUp.
        /// </summary>
        private void btnSignup_Click(object sender, RoutedEventArgs e)
        {
            ProcessSignUp();
        }

        private void txtSignupUsername_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                ProcessSignUp();
        }
        /// <summary>
        /// Follows the same pattern as ProcessSignIn, but with a 10-second timeout, and every
        /// request error is reported as a sign-up timeout.
        /// </summary>
        void ProcessSignUp()
        {
            DoLog(new LogInfo("Initializing SignUp", "btnSignup_Click", LogInfo.LogType.Info));

            if (ValidateSignUp())
            {
                DoLog(new LogInfo("Parameters Validated", "btnSignup_Click", LogInfo.LogType.Info));
                if (IsOnline)
                {
                    // Works like the sign-in flags: the first one marks a received reply, the
                    // second makes sure only one path reports the outcome.
                    bool _isResponseRecieved = false;
                    bool _isProcessResponse = true;
                    DoLog(new LogInfo("Network is connected", "btnSignup_Click", LogInfo.LogType.Info));
                    // Build the dictionary of POST parameters
                    var postParameters = new Dictionary<string, string>();
                    // Both username and email are filled from txtSignupEmail, so the account name
                    // is the e-mail address.
                    postParameters.Add("username", Uri.EscapeDataString(txtSignupEmail.Text.Trim()));
                    postParameters.Add("password", Uri.EscapeDataString(txtSignupPassword.Password.Trim()));
                    postParameters.Add("email", Uri.EscapeDataString(txtSignupEmail.Text.Trim()));

                    //Set timmer
                    DispatcherTimer _dispatcherTimer = new DispatcherTimer();
                    // The timeout here is 10 seconds, against 60 for sign-in.
                    _dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
                    _dispatcherTimer.Tick += delegate(object start_s, EventArgs start_e)
                    {

                        // Fires only if no response has arrived and nothing has handled the
                        // outcome yet.
                        if (!_isResponseRecieved && _isProcessResponse)
                        {
                            _isProcessResponse = false;
                            HideSigninBusyIndicator();
                            Notification notification = new Notification(LanguageResources.ApplicationStrings.ErrorSignupTimeout, LanbevikNotificationType.Error, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                            AddNewNotification(notification);
                        }
                        _dispatcherTimer.Stop();
                    };
                    _dispatcherTimer.Start();

                    RequestsService requestsService = new RequestsService();
                    requestsService.PostResponseCompleted += delegate(object req_s, PostGetRequestCompletedEventArgs req_e)
                    {
                        // The first callback stops the timer, so the timeout notification cannot
                        // follow a response.
                        if (!_isResponseRecieved)
                        {
                            _isResponseRecieved = true;
                            _dispatcherTimer.Stop();
                        }

                        // Unlike sign-in, any error is treated as a failure: it is reported once
                        // if not yet handled, and the result is never parsed.
                        if (req_e.Error != null)
                        {
                            if (_isProcessResponse)
                            {
                                _isProcessResponse = false;
                                HideSigninBusyIndicator();
                                Notification notification = new Notification(LanguageResources.ApplicationStrings.ErrorSignupTimeout, LanbevikNotificationType.Error, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                                AddNewNotification(notification);
                            }
                            return;
                        }
                        if (req_e.Error == null)
                        {
                            // The busy indicator is hidden before ProcessSignUpResponse handles
                            // the result.
                            HideSigninBusyIndicator();
                            ProcessSignUpResponse(req_e.Result);
                            _isProcessResponse = false;
                        }
                    };
                    // As with sign-in, Source and MachineId are appended to the request address.
                    requestsService.Post("https://accounts.example/SignUpUserAction.do?ver=VS.2013.08.07.002&action=processSignUp" + InitializationParameters.Source + InitializationParameters.MachineId, postParameters);
                    ShowSigninBusyIndicator(LanguageResources.ApplicationStrings.SignupProgressText);
                }
                else
                {
                    DoLog(new LogInfo("Network is not connected", "btnSignup_Click", LogInfo.LogType.Info));
                    // When offline, no request is made and only the connection error notification
                    // is queued.
                    Notification notification = new Notification(LanguageResources.ApplicationStrings.UnabletoConnectInternetText, LanbevikNotificationType.Error, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                    AddNewNotification(notification);
                }
            }
            else
            {
                // Drops the last inline of the sign-up error summary before showing it, as the
                // sign-in path does.
                textBlockSignupErrorSummary.Inlines.RemoveAt(textBlockSignupErrorSummary.Inlines.Count - 1);
                SignupErrorSummary.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
