/*
 * Runs the sign-up, forgot-password, invitation-code and automatic session-check flows of the main
 * page. Each flow first validates its form fields. It then posts a request through a new
 * RequestsService, guarded by a ten-second DispatcherTimer. A successful body goes to a
 * Process…Response method, which parses it with _cmdParsingService.ParseSigninResponse and updates
 * visibility, flags and navigation. Local flags shared by each timer tick and its completion
 * handler make sure only the first of timeout or reply shows a notification. The invitation flow
 * sets _isInvitationCodeChecked, which the sign-up response reads later, and the session check
 * starts _commandReadTimer only while isCommandTimerStarted is false.
 */
#region ReferencesRegion

using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Zaldalin.Solsavan.PopupWindow;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Lanbevik.Playerapp.Host.Helpers;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using System.Windows.Threading;


#endregion

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, Logger.ILogReporter
    {
        #region Authentication
        /// <summary>
        /// Checks the sign-up form and reports every failing field at once instead of stopping at
        /// the first. isValid only moves from true to false, and each failure marks its field and
        /// appends a message plus a LineBreak to textBlockSignupErrorSummary. Example: a blank
        /// email and a 4-character password add two messages and return false.
        /// </summary>
        private bool ValidateSignUp()
        {
            var isValid = true;

            // All four forms are cleared, not just sign-up, so marks left on another panel never
            // show next to this one.
            ClearForgetPasswordValidation();
            ClearSignInValidation();
            ClearSignUpValidation();
            ClearInvitationCodeValidation();
            
            // Setting Text to empty drops the Inlines appended on the previous attempt, so
            // messages do not pile up across attempts.
            textBlockSignupErrorSummary.Text = string.Empty;

            // Check Sign Up Email Blank
            if (string.IsNullOrEmpty(txtSignupEmail.Text.Trim()))
            {
                txtSignupEmail.SetValidation(string.Empty);
                txtSignupEmail.RaiseValidationError();
                textBlockSignupErrorSummary.Inlines.Add(ApplicationStrings.BlankEmailText);
                textBlockSignupErrorSummary.Inlines.Add(new LineBreak());
                isValid = false;
            }
            else // Check correct Email Pattern
            {
                const string expression = "^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
                if (!System.Text.RegularExpressions.Regex.IsMatch(txtSignupEmail.Text.Trim(), expression, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    txtSignupEmail.SetValidation(string.Empty);
                    txtSignupEmail.RaiseValidationError();
                    textBlockSignupErrorSummary.Inlines.Add(ApplicationStrings.EmailInCorrectFormatText);
                    textBlockSignupErrorSummary.Inlines.Add(new LineBreak());
                    isValid = false;
                }
            }

            // Check Sign Up Password Blanks
            if (string.IsNullOrEmpty(txtSignupPassword.Password.Trim()))
            {
                txtSignupPassword.SetValidation(string.Empty);
                txtSignupPassword.RaiseValidationError();
                textBlockSignupErrorSummary.Inlines.Add(ApplicationStrings.BlankPasswordText);
                textBlockSignupErrorSummary.Inlines.Add(new LineBreak());
                isValid = false;
            }
            else if (txtSignupPassword.Password.Trim().Length < 6)
            {
                txtSignupPassword.SetValidation(string.Empty);
                txtSignupPassword.RaiseValidationError();
                textBlockSignupErrorSummary.Inlines.Add(ApplicationStrings.InvalidPasswordText);
                textBlockSignupErrorSummary.Inlines.Add(new LineBreak());
                isValid = false;
            }

            // Check Sign Up Confirm Password Blank
            if (string.IsNullOrEmpty(txtSignupConfirmPassword.Password.Trim()))
            {
                txtSignupConfirmPassword.SetValidation(string.Empty);
                txtSignupConfirmPassword.RaiseValidationError();
                textBlockSignupErrorSummary.Inlines.Add(ApplicationStrings.BlankConfirmPasswordText);
                textBlockSignupErrorSummary.Inlines.Add(new LineBreak());
                isValid = false;
            }
            else if (txtSignupPassword.Password.Trim() != txtSignupConfirmPassword.Password.Trim())
            {
                txtSignupConfirmPassword.SetValidation(string.Empty);
                txtSignupConfirmPassword.RaiseValidationError();
                textBlockSignupErrorSummary.Inlines.Add(ApplicationStrings.PasswordConfirmPasswordNotMatchText);
                textBlockSignupErrorSummary.Inlines.Add(new LineBreak());
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Hides the sign-up summary panel and clears the field marks. The summary text itself is
        /// left alone, because ValidateSignUp empties it at the start of each attempt.
        /// </summary>
        private void ClearSignUpValidation()
        {
            SignupErrorSummary.Visibility = Visibility.Collapsed;
            txtSignupEmail.ClearValidationError();
            txtSignupPassword.ClearValidationError();
            txtSignupConfirmPassword.ClearValidationError();
        }

        /// <summary>
        /// Returns the sign-up form to a blank, editable state. Resetting IsReadOnly undoes the
        /// lock that ProcessInvitationCodeResponse puts on the email field after a successful code
        /// check.
        /// </summary>
        private void ClearSignUpForm()
        {
            ClearSignUpValidation();

            txtSignupEmail.Text = string.Empty;
            txtSignupPassword.Password = string.Empty;
            txtSignupConfirmPassword.Password = string.Empty;
            txtSignupEmail.IsReadOnly = false;
        }

        /// <summary>
        /// Parses a sign-up reply and either signs the user in and navigates, or shows the matching
        /// error state. On success, navigation goes to the first that applies: the server's
        /// RedirectUrl; search home on Mac OS X; the previous link unless it was a SearchHome link;
        /// otherwise search home. Any exception from parsing or from the UI updates is logged and
        /// swallowed. The page is left as far as the steps had got.
        /// </summary>
        private void ProcessSignUpResponse(string response)
        {
            try
            {
                var signInResponse = _cmdParsingService.ParseSigninResponse(response);
                if (signInResponse.Status == SignInResponse.SignInResponseStatus.success)
                {
                    SignUpReminder.Visibility = Visibility.Collapsed;
                    isVisibleMyLanbevik = true;
                    trialPeriodResponse = null;
                    // The flag image appears only when the server sent an image address. That
                    // address is parsed with UriKind.Absolute, so a relative value throws, is
                    // caught below and skips every later success step.
                    if (signInResponse.FlagImageUrl != null)
                    {
                        Flag.Visibility = Visibility.Visible;
                        Flag.Source = new BitmapImage(new Uri(signInResponse.FlagImageUrl.ToString(),UriKind.Absolute));
                        ToolTipService.SetToolTip(Flag, signInResponse.CountryDisplayName);
                        ToolTipService.SetPlacement(Flag, System.Windows.Controls.Primitives.PlacementMode.Left);
                        Flag.Tag = signInResponse;
                    }

                    // The signed-in state is switched, using the server's AuthId and Username,
                    // before any of the navigation below runs.
                    SwitchAuthenticationStates(true, signInResponse.AuthId, signInResponse.Username);
                    SignUpCompleted();

                    if (signInResponse.RedirectUrl != null)
                    {
                        LoadPage(signInResponse.RedirectUrl.AbsoluteUri);
                        SwitchToBrowser();
                    }
                    else
                    {
                        // On Mac OS X the previous page is never restored: without a redirect the
                        // user always lands on search home.
                        if (Environment.OSVersion.Platform == PlatformID.MacOSX)
                        {
                            SearchHomeClick();
                        }
                        else
                        {
                            // PreviousPageUrl only has to be non-null here. The page actually
                            // loaded is rebuilt from PreviousLink.Url, which overwrites
                            // PreviousPageUrl. Example: a previous link of type SearchHome falls
                            // through to SearchHomeClick.
                            if (PreviousPageUrl != null && PreviousLink != null && PreviousLink.Type != InitializationParameters.LinkType.SearchHome)
                            {
                                PreviousPageUrl = new Uri(PreviousLink.Url);
                                LoadPage(PreviousPageUrl.AbsoluteUri);
                                SwitchToBrowser();
                            }
                            else
                            {
                                SearchHomeClick();
                            }
                        }
                    }
                }
                else if ((signInResponse.Status == SignInResponse.SignInResponseStatus.error))
                {
                    // IsAvailable is nullable, and only an explicit false shows the not-available
                    // grid. Null falls through to the invitation checks.
                    if (signInResponse.IsAvailable != null && !signInResponse.IsAvailable.Value)
                    {
                        GridNotAvailable.Visibility = Visibility.Visible;
                        GridAvailable.Visibility = Visibility.Collapsed;
                    }
                    else if (signInResponse.IsInvitationRequired != null && signInResponse.IsInvitationRequired.Value && !_isInvitationCodeChecked)
                    {
                        SwitchSignUpInvitation(false);
                    }
                    else
                    {
                        // An explicit false for IsInvitationRequired switches to the sign-up view
                        // before the message is shown. Null leaves the current view unchanged.
                        if (signInResponse.IsInvitationRequired != null && !signInResponse.IsInvitationRequired.Value)
                        {
                            SwitchSignUpInvitation(true);
                        }

                        // ValidateSignUp emptied the summary before the request was sent, so this
                        // server message is normally its only content.
                        textBlockSignupErrorSummary.Inlines.Add(signInResponse.ErrorMessage);
                        SignupErrorSummary.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, so a failed parse shows nothing to the user and
                // leaves the busy indicator already hidden.
                DoLog(new Logger.LogInfo(ex.ToString(), "ProcessSignIn", Logger.LogInfo.LogType.Exception));
            }
        }
        #endregion
        
        #region Forgot Password
        /// <summary>
        /// The button and the Enter key in the email box both go through ProcessForgetPassword, so
        /// they behave the same.
        /// </summary>
        private void btnForgetPassword_Click(object sender, RoutedEventArgs e)
        {
            ProcessForgetPassword();
        }

        /// <summary>
        /// Processing ForgotPassword code here
        /// </summary>
        private void ProcessForgetPassword()
        {
            // Validates the forgot-password email, then posts it if the device is online.
            // Otherwise it raises an "unable to connect" notification. Validation failures are
            // shown in the sign-in error summary, which this panel shares with sign-in.
            DoLog(new Logger.LogInfo("Initializing SignUp",
                                     "btnForgetPassword_Click",
                                     Logger.LogInfo.LogType.Information));

            if (ValidateForgetPassword())
            {
                DoLog(new Logger.LogInfo("Parameters Validated",
                                         "btnForgetPassword_Click",
                                         Logger.LogInfo.LogType.Information));

                // When offline, no timer is created and no request is sent; only the notification
                // below appears.
                if (IsOnline)
                {
                    // isResponseReceived records that the reply or the timeout has been handled.
                    // isProcessResponse stays true until one of the two paths has shown its
                    // outcome. Once it is false, later events do nothing.
                    var isResponseReceived = false;
                    var isProcessResponse = true;

                    DoLog(new Logger.LogInfo("Network is connected",
                                             "btnForgetPassword_Click",
                                             Logger.LogInfo.LogType.Information));

                    var postParameters = new Dictionary<string, string>();
                    postParameters.Add("email",
                                       Uri.EscapeUriString(
                                           txtForgetPasswordEmail.Text.Trim()));

                    var dispatcherTimer = new DispatcherTimer();
                    // Ten seconds is the whole budget for a reply before the connection-lost
                    // notification is shown.
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
                    dispatcherTimer.Tick += 
                        delegate
                        {
                            // The tick acts only if no reply has arrived. It sets both flags, so a
                            // late reply is ignored and every later tick finds the guard false.
                            if (!isResponseReceived && isProcessResponse)
                            {
                                HideSigninBusyIndicator();

                                var notification = new Infrastructure.Objects.Notification(
                                    ApplicationStrings.ApplicationConnectionLostInternetText, 1, ApplicationStrings.OkText,
                                    string.Empty,
                                    Visibility.Visible, Visibility.Collapsed);
                                AddNewNotification(notification);
                                isResponseReceived = true;
                                isProcessResponse = false;
                            }
                        };

                    // The timer starts before Post is called, so the ten seconds cover the whole
                    // request.
                    dispatcherTimer.Start();

                    var requestsService = new RequestsService();
                    requestsService.PostResponseCompleted +=
                    delegate(object src, PostGetRequestCompletedEventArgs r)
                    {
                        // Marked as received first, so a tick that fires after this point never
                        // adds a timeout notification, even when this reply turns out to be an
                        // error.
                        isResponseReceived = true;
                        
                        if(isProcessResponse)
                        {
                            HideSigninBusyIndicator();
                            // A reply counts as a success only with no error text and a non-empty
                            // body. An empty body with no error is treated as a failure and shows
                            // the internet-problem notification.
                            if (string.IsNullOrEmpty(r.Error) && !string.IsNullOrEmpty(r.Result))
                            {
                                DoLog(new Logger.LogInfo("Response Received as success",
                                                        "btnForgetPassword_Click",
                                                        Logger.LogInfo.LogType.Information));

                                DoLog(new Logger.LogInfo("SignInResponse: discription : " + r.Result,
                                                         "btnForgetPassword_Click",
                                                         Logger.LogInfo.LogType.Information));

                                // The timer is stopped before the body is handled, so a slow
                                // ProcessForgetPasswordResponse cannot be overtaken by a tick.
                                dispatcherTimer.Stop();
                                ProcessForgetPasswordResponse(r.Result);
                            }
                            else
                            {
                                dispatcherTimer.Stop();

                                DoLog(
                                    new Logger.LogInfo(
                                        "Response Received as Error " + r.Error + " and Result : " +r.Result,
                                        "btnForgetPassword_Click",
                                        Logger.LogInfo.LogType.Error));

                                var notification = new Infrastructure.Objects.Notification(
                                    ApplicationStrings.ApplicationDetectedInternetProvlemText, 1, ApplicationStrings.OkText,
                                    string.Empty,
                                    Visibility.Visible, Visibility.Collapsed);
                                AddNewNotification(notification);
                                // Clearing isProcessResponse makes any further completion or tick
                                // for this request a no-op.
                                isProcessResponse = false;
                            }
                        }
                    };

                    requestsService.Post("http://portal.musicservice.example/forgotPasswordUserAction.do?ver=VS.2013.08.07.002&action=processForgetPassword", postParameters);
                    // The busy indicator is shown after Post is called. Whichever handler runs
                    // first hides it.
                    ShowSigninBusyIndicator(ApplicationStrings.ForgotPasswordProgressText);
                }
                else
                {
                    DoLog(new Logger.LogInfo("Network is not connected",
                                             "btnForgetPassword_Click",
                                             Logger.LogInfo.LogType.Information));

                    var notification = new Infrastructure.Objects.Notification(
                                    ApplicationStrings.UnabletoConnectInternetText, 1, ApplicationStrings.OkText, string.Empty,
                                    Visibility.Visible, Visibility.Collapsed);
                    AddNewNotification(notification);
                }
            }
            else
            {
                // The last inline is the LineBreak added after the final message, so removing it
                // stops the summary ending in a blank line. A failed validation always adds at
                // least one message and one break, so the index is never negative.
                textBlockSigninErrorSummary.Inlines.RemoveAt(textBlockSigninErrorSummary.Inlines.Count - 1);
                SigninErrorSummary.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Enter submits the same way as the button. Other keys pass through untouched.
        /// </summary>
        private void txtForgetPasswordEmail_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ProcessForgetPassword();
            }
        }

        /// <summary>
        /// Validating the forgot password email
        /// </summary>
        /// <returns>IsValid: Flag represent if the validation succees or falis</returns>
        private bool ValidateForgetPassword()
        {
            // Same accumulation as ValidateSignUp, but only the email is checked. Messages go to
            // textBlockSigninErrorSummary because the forgot-password panel has no summary of its
            // own.
            var isValid = true;

            ClearForgetPasswordValidation();
            ClearSignInValidation();
            ClearSignUpValidation();
            ClearInvitationCodeValidation();

            // Emptying Text removes the previous attempt's Inlines before new messages are added.
            textBlockSigninErrorSummary.Text = string.Empty;

            // Check Forget Password Blank
            if (string.IsNullOrEmpty(txtForgetPasswordEmail.Text.Trim()))
            {
                txtForgetPasswordEmail.SetValidation(string.Empty);
                txtForgetPasswordEmail.RaiseValidationError();
                textBlockSigninErrorSummary.Inlines.Add(ApplicationStrings.BlankEmailText);
                textBlockSigninErrorSummary.Inlines.Add(new LineBreak());
                isValid = false;
            }
            else // Check correct Email Pattern
            {
                // This copy of the pattern is separate from the ones in the sign-up and invitation
                // checks, so changing one does not change the others.
                const string expression = "^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
                if (!System.Text.RegularExpressions.Regex.IsMatch(txtForgetPasswordEmail.Text.Trim(), expression, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    txtForgetPasswordEmail.SetValidation(string.Empty);
                    txtForgetPasswordEmail.RaiseValidationError();
                    textBlockSigninErrorSummary.Inlines.Add(ApplicationStrings.EmailInCorrectFormatText);
                    textBlockSigninErrorSummary.Inlines.Add(new LineBreak());
                    isValid = false;
                }
            }

            return isValid;
        }

        private void ClearForgetPasswordValidation()
        {
            // Both the error and the success summaries are hidden. The success text is reset here
            // because ProcessForgetPasswordResponse appends to it rather than replacing it.
            SigninErrorSummary.Visibility = Visibility.Collapsed;
            SigninSuccessSummary.Visibility = Visibility.Collapsed;
            txtForgetPasswordEmail.ClearValidationError();            
            textBlockSigninSuccessSummary.Text = string.Empty;
        }

        /// <summary>
        /// Also collapses the forgot-password panel if it is open, so the next visit starts with it
        /// hidden.
        /// </summary>
        private void ClearForgetPasswordForm()
        {
            ClearForgetPasswordValidation();

            txtForgetPasswordEmail.Text = string.Empty;
            if (textBlockForgetPasswordEmail.Visibility == Visibility.Visible)
            {
                textBlockForgetPasswordEmail.Visibility = Visibility.Collapsed;
                grdForgetPasswordEmail.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handling ForgotPassword web service response
        /// </summary>
        /// <param name="response"></param>
        private void ProcessForgetPasswordResponse(string response)
        {
            // Success appends the "email sent" text to the success summary, and error appends the
            // server message to the error summary. Any other status changes nothing on screen.
            // Exceptions are logged and swallowed.
            try
            {
                var signInResponse = _cmdParsingService.ParseSigninResponse(response);
                if (signInResponse.Status  == SignInResponse.SignInResponseStatus.success)
                {
                    textBlockSigninSuccessSummary.Inlines.Add(ApplicationStrings.ForgotPasswordEmailSentText);
                    SigninSuccessSummary.Visibility = Visibility.Visible;
                }
                else if(signInResponse.Status == SignInResponse.SignInResponseStatus.error)
                {
                    textBlockSigninErrorSummary.Inlines.Add(signInResponse.ErrorMessage);
                    SigninErrorSummary.Visibility = Visibility.Visible;
                }
            }
            catch(Exception ex)
            {
                DoLog(new Logger.LogInfo(
                         ex.ToString(),
                         "ProcessSignIn", Logger.LogInfo.LogType.Exception));
            }
        }
        #endregion

        /// <summary>
        /// Toggles the forgot-password panel. Closing it also discards the typed email and its
        /// error mark, so reopening starts blank.
        /// </summary>
        private void hlbSigninForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            ClearSignInValidation();
            
            if (textBlockForgetPasswordEmail.Visibility == Visibility.Collapsed)
            {
                textBlockForgetPasswordEmail.Visibility = Visibility.Visible;
                grdForgetPasswordEmail.Visibility = Visibility.Visible;
            }
            else
            {
                txtForgetPasswordEmail.Text = string.Empty;
                txtForgetPasswordEmail.ClearValidationError();
                textBlockForgetPasswordEmail.Visibility = Visibility.Collapsed;
                grdForgetPasswordEmail.Visibility = Visibility.Collapsed;
            }
        }

        #region Automatic Sign in
        /// <summary>
        /// Checking Initial Session
        /// </summary>
        private void CheckInitialSession()
        {
            // Asks the server whether a session already exists and hands the reply to
            // ProcessInitialSessionResponse. When offline, nothing happens: there is no
            // notification, no navigation and no command timer start.
            DoLog(new Logger.LogInfo("Initializing Session Check",
                                     "CheckInitialSession",
                                     Logger.LogInfo.LogType.Information));

            if (IsOnline)
            {
                // A single flag is enough here, because the tick stops its own timer and can only
                // fire once.
                var isProcessResponse = true;

                DoLog(new Logger.LogInfo("Network is connected",
                                         "CheckInitialSession",
                                         Logger.LogInfo.LogType.Information));

                var dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
                dispatcherTimer.Tick +=
                    delegate
                    {
                        // Stopping first makes this timeout a one-shot, unlike the forgot-password
                        // and invitation timers.
                        dispatcherTimer.Stop();
                        if (isProcessResponse)
                        {
                            HideSigninBusyIndicator();

                            var notification = new Infrastructure.Objects.Notification(
                                ApplicationStrings.ApplicationConnectionLostInternetText, 1, ApplicationStrings.OkText,
                                string.Empty,
                                Visibility.Visible, Visibility.Collapsed);
                            AddNewNotification(notification);
                            isProcessResponse = false;
                        }
                    };

                dispatcherTimer.Start();

                var requestsService = new RequestsService();
                requestsService.PostResponseCompleted +=
                delegate(object src, PostGetRequestCompletedEventArgs r)
                {
                    // If the timeout has already fired, a late reply is dropped entirely, even a
                    // valid existing session.
                    if (isProcessResponse)
                    {
                        HideSigninBusyIndicator();
                        if (string.IsNullOrEmpty(r.Error) && !string.IsNullOrEmpty(r.Result))
                        {
                            DoLog(new Logger.LogInfo("Response Received as success",
                                                     "CheckInitialSession",
                                                     Logger.LogInfo.LogType.Information));

                            // Only the body length is written to the log here, while the other
                            // flows log the full reply text.
                            DoLog(new Logger.LogInfo("InitialSession: response received, length : " + r.Result.Length,
                                                     "CheckInitialSession",
                                                     Logger.LogInfo.LogType.Information));

                            dispatcherTimer.Stop();
                            ProcessInitialSessionResponse(r.Result);
                        }
                        else
                        {
                            dispatcherTimer.Stop();
                            DoLog(
                                new Logger.LogInfo(
                                    "Response Received as Error " + r.Error + " and Result : " + r.Result,
                                    "CheckInitialSession",
                                    Logger.LogInfo.LogType.Error));

                            var notification = new Infrastructure.Objects.Notification(
                                ApplicationStrings.ApplicationDetectedInternetProvlemText, 1, ApplicationStrings.OkText,
                                string.Empty,
                                Visibility.Visible, Visibility.Collapsed);
                            AddNewNotification(notification);
                            isProcessResponse = false;
                        }
                    }
                };


                // Source and MachineId are appended straight onto the query string, with no
                // separator or escaping added here. Any "&" or parameter name has to come from
                // those values themselves. The empty dictionary sends no form fields.
                requestsService.Post(
                    "http://portal.musicservice.example/SignInUserAction.do?ver=VS.2013.08.07.002&action=isSessionExist" + InitializationParameters.Source +
                    InitializationParameters.MachineId, new Dictionary<string, string>());
                ShowSigninBusyIndicator(ApplicationStrings.SigninProgressText);
            }
        }

        /// <summary>
        /// Process Initial Session response
        /// </summary>
        /// <param name="response"></param>
        private void ProcessInitialSessionResponse(string response)
        {
            // Unlike the sign-up handler, this applies its steps whatever the status. The
            // invitation view, flag, authentication state, SignUpCompleted and navigation all run
            // even for an error. Example: an error status with no redirect still goes to search
            // home, signed out, because the success comparison passes false.
            try
            {
                var signInResponse = _cmdParsingService.ParseSigninResponse(response);
                if (signInResponse.Status == SignInResponse.SignInResponseStatus.success)
                {
                    isVisibleMyLanbevik = true;
                    trialPeriodResponse = null;
                }

                // The invitation requirement is applied for any status. Null leaves the current
                // view as it is.
                if (signInResponse.IsInvitationRequired != null && signInResponse.IsInvitationRequired.Value)
                {
                    SwitchSignUpInvitation(false);
                }
                else if (signInResponse.IsInvitationRequired != null && !signInResponse.IsInvitationRequired.Value)
                {
                    SwitchSignUpInvitation(true);
                }

                if (signInResponse.FlagImageUrl != null)
                {
                    Flag.Visibility = Visibility.Visible;
                    // A relative flag address throws here. The catch below then skips
                    // authentication, navigation and the command timer.
                    Flag.Source = new BitmapImage(new Uri(signInResponse.FlagImageUrl.ToString(), UriKind.Absolute));
                    ToolTipService.SetToolTip(Flag, signInResponse.CountryDisplayName);
                    ToolTipService.SetPlacement(Flag, System.Windows.Controls.Primitives.PlacementMode.Left);
                    Flag.Tag = signInResponse;
                }

                // The signed-in flag is the success comparison itself, so any non-success status
                // leaves the page signed out.
                SwitchAuthenticationStates(signInResponse.Status == SignInResponse.SignInResponseStatus.success, signInResponse.AuthId, signInResponse.Username);
                SignUpCompleted();

                if (signInResponse.RedirectUrl != null)
                {
                    LoadPage(signInResponse.RedirectUrl.AbsoluteUri);
                    SwitchToBrowser();
                }
                else
                {
                    SearchHomeClick();
                }

                // Starting Command Timer
                if (Environment.OSVersion.Platform != PlatformID.MacOSX)
                {
                    if (!isCommandTimerStarted)
                    {
                        isCommandTimerStarted = true;
                        _commandReadTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new Logger.LogInfo(ex.ToString(), "ProcessSignIn", Logger.LogInfo.LogType.Exception));
            }
        }
        #endregion

        #region Signup/Invitation code
        /// <summary>
        /// Button and Enter key both go through ProcessInvitationCode.
        /// </summary>
        private void btnSignupInvitation_Click(object sender, RoutedEventArgs e)
        {
            ProcessInvitationCode();
        }

        private void txtSignupInvitationEmail_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ProcessInvitationCode();
            }
        }

        /// <summary>
        /// Validates the invitation email and code, then posts both if the device is online. It
        /// uses the same timeout and flag pattern as the forgot-password flow, and a successful
        /// body goes to ProcessInvitationCodeResponse.
        /// </summary>
        private void ProcessInvitationCode()
        {
            DoLog(new Logger.LogInfo("Initializing Invitation Code",
                                     "ProcessInvitationCode",
                                     Logger.LogInfo.LogType.Information));

            if (ValidateInvitationCode())
            {
                // The checked flag is reset before the request. A failed or timed-out check then
                // leaves ProcessSignUpResponse treating the code as unchecked.
                _isInvitationCodeChecked = false;
                DoLog(new Logger.LogInfo("Parameters Validated",
                                         "ProcessInvitationCode",
                                         Logger.LogInfo.LogType.Information));

                if (IsOnline)
                {
                    // Same pair of flags as the forgot-password flow: the first of reply or
                    // timeout clears isProcessResponse, and everything after it is ignored.
                    var isResponseReceived = false;
                    var isProcessResponse = true;

                    DoLog(new Logger.LogInfo("Network is connected",
                                             "ProcessInvitationCode",
                                             Logger.LogInfo.LogType.Information));

                    var postParameters = new Dictionary<string, string>();
                    // Both values are trimmed and escaped with Uri.EscapeUriString before being
                    // posted.
                    postParameters.Add("email",
                                       Uri.EscapeUriString(
                                           txtSignupInvitationEmail.Text.Trim()));
                    postParameters.Add("invitationCode",
                                       Uri.EscapeUriString(
                                           txtSignupInvitationCode.Text.Trim()));

                    var dispatcherTimer = new DispatcherTimer();
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
                    dispatcherTimer.Tick +=
                        delegate
                        {
                            if (!isResponseReceived && isProcessResponse)
                            {
                                HideSigninBusyIndicator();

                                var notification = new Infrastructure.Objects.Notification(
                                    ApplicationStrings.ApplicationConnectionLostInternetText, 1, ApplicationStrings.OkText,
                                    string.Empty,
                                    Visibility.Visible, Visibility.Collapsed);
                                AddNewNotification(notification);
                                isResponseReceived = true;
                                isProcessResponse = false;
                            }
                        };

                    dispatcherTimer.Start();

                    var requestsService = new RequestsService();
                    requestsService.PostResponseCompleted +=
                    delegate(object src, PostGetRequestCompletedEventArgs r)
                    {
                        // Set before anything else so a tick that fires during the handling below
                        // cannot add a second notification.
                        isResponseReceived = true;
                        
                        if(isProcessResponse)
                        {
                            HideSigninBusyIndicator();
                            // Success needs no error text and a non-empty body. Anything else
                            // shows the internet-problem notification and ends the request.
                            if (string.IsNullOrEmpty(r.Error) && !string.IsNullOrEmpty(r.Result))
                            {
                                DoLog(new Logger.LogInfo("Response Received as success",
                                                        "ProcessInvitationCode",
                                                        Logger.LogInfo.LogType.Information));

                                DoLog(new Logger.LogInfo("SignInResponse: discription : " + r.Result,
                                                         "ProcessInvitationCode",
                                                         Logger.LogInfo.LogType.Information));

                                dispatcherTimer.Stop();
                                ProcessInvitationCodeResponse(r.Result);
                            }
                            else
                            {
                                dispatcherTimer.Stop();

                                DoLog(
                                    new Logger.LogInfo(
                                        "Response Received as Error " + r.Error + " and Result : " + r.Result,
                                        "ProcessInvitationCode",
                                        Logger.LogInfo.LogType.Error));

                                var notification = new Infrastructure.Objects.Notification(
                                    ApplicationStrings.ApplicationDetectedInternetProvlemText, 1, ApplicationStrings.OkText,
                                    string.Empty,
                                    Visibility.Visible, Visibility.Collapsed);
                                AddNewNotification(notification);
                                isProcessResponse = false;
                            }
                        }
                    };

                    // The busy indicator uses the sign-up progress text and is hidden by whichever
                    // handler runs first.
                    requestsService.Post("http://portal.musicservice.example/SignUpUserAction.do?ver=VS.2013.08.07.002&action=processSignUpByInvitedCode", postParameters);
                    ShowSigninBusyIndicator(ApplicationStrings.SignupProgressText);                    
                }
                else
                {
                    DoLog(new Logger.LogInfo("Network is not connected",
                                             "ProcessInvitationCode",
                                             Logger.LogInfo.LogType.Information));

                    var notification = new Infrastructure.Objects.Notification(
                                    ApplicationStrings.UnabletoConnectInternetText, 1, ApplicationStrings.OkText, string.Empty,
                                    Visibility.Visible, Visibility.Collapsed);
                    AddNewNotification(notification);
                }
            }
            else
            {
                // Removes the trailing LineBreak after the last message. A failed check always
                // added at least one message and one break, so the index is valid.
                textBlockSignupInvitationErrorSummary.Inlines.RemoveAt(textBlockSignupInvitationErrorSummary.Inlines.Count - 1);
                SignupInvitationErrorSummary.Visibility = Visibility.Visible;
            }
        }

        private bool ValidateInvitationCode()
        {
            // Both fields are always checked and every failure is collected. The code is only
            // tested for being blank, not for its format.
            var isValid = true;

            ClearForgetPasswordValidation();
            ClearSignInValidation();
            ClearSignUpValidation();
            ClearInvitationCodeValidation();

            // Emptying Text removes the previous attempt's messages before new ones are added.
            textBlockSignupInvitationErrorSummary.Text = string.Empty;

            // Check Sign Up Email Blank
            if (string.IsNullOrEmpty(txtSignupInvitationEmail.Text.Trim()))
            {
                txtSignupInvitationEmail.SetValidation(string.Empty);
                txtSignupInvitationEmail.RaiseValidationError();
                textBlockSignupInvitationErrorSummary.Inlines.Add(ApplicationStrings.BlankEmailText);
                textBlockSignupInvitationErrorSummary.Inlines.Add(new LineBreak());
                isValid = false;
            }
            else // Check correct Email Pattern
            {
                // This copy of the email pattern is separate from the sign-up copy, so the two
                // must be changed together to stay in step.
                const string expression = "^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
                if (!System.Text.RegularExpressions.Regex.IsMatch(txtSignupInvitationEmail.Text.Trim(), expression, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    txtSignupInvitationEmail.SetValidation(string.Empty);
                    txtSignupInvitationEmail.RaiseValidationError();
                    textBlockSignupInvitationErrorSummary.Inlines.Add(ApplicationStrings.EmailInCorrectFormatText);
                    textBlockSignupInvitationErrorSummary.Inlines.Add(new LineBreak());
                    isValid = false;
                }
            }

            // Check Sign Up Invitation Code Blanks
            if (string.IsNullOrEmpty(txtSignupInvitationCode.Text.Trim()))
            {
                txtSignupInvitationCode.SetValidation(string.Empty);
                txtSignupInvitationCode.RaiseValidationError();
                textBlockSignupInvitationErrorSummary.Inlines.Add(ApplicationStrings.BlankInvitationCodeText);
                textBlockSignupInvitationErrorSummary.Inlines.Add(new LineBreak());
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Hides the invitation summary panel and clears both field marks. The summary text is
        /// reset by ValidateInvitationCode instead.
        /// </summary>
        private void ClearInvitationCodeValidation()
        {
            SignupInvitationErrorSummary.Visibility = Visibility.Collapsed;
            txtSignupInvitationEmail.ClearValidationError();
            txtSignupInvitationCode.ClearValidationError();
        }

        /// <summary>
        /// Clears the marks and then blanks both invitation fields, so the form starts fresh.
        /// </summary>
        private void ClearInvitationCodeForm()
        {
            ClearInvitationCodeValidation();

            txtSignupInvitationEmail.Text = string.Empty;
            txtSignupInvitationCode.Text = string.Empty;
        }

        /// <summary>
        /// On success, marks the code as checked, switches to the sign-up view and pre-fills its
        /// email. On error, shows the server message in the invitation summary. Exceptions are
        /// logged and swallowed.
        /// </summary>
        private void ProcessInvitationCodeResponse(string response)
        {
            try
            {
                var signInResponse = _cmdParsingService.ParseSigninResponse(response);
                if (signInResponse.Status == SignInResponse.SignInResponseStatus.success)
                {
                    // This flag lets a later sign-up error show its message instead of sending the
                    // user back to the invitation view.
                    _isInvitationCodeChecked = true;
                    SwitchSignUpInvitation(true);
                    // ClearSignUpForm blanks the email and makes it editable, so it has to run
                    // before the copy and the lock. In the reverse order the copied address would
                    // be wiped and left unlocked.
                    ClearSignUpForm();
                    // The raw invitation email is copied, not the trimmed value that was posted,
                    // so surrounding spaces carry over into the locked field.
                    txtSignupEmail.Text = txtSignupInvitationEmail.Text;
                    txtSignupEmail.IsReadOnly = true;
                }
                else if (signInResponse.Status == SignInResponse.SignInResponseStatus.error)
                {
                    // ValidateInvitationCode emptied this summary before the request, so the
                    // server message is normally its only content.
                    textBlockSignupInvitationErrorSummary.Inlines.Add(signInResponse.ErrorMessage);
                    SignupInvitationErrorSummary.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                DoLog(new Logger.LogInfo(
                         ex.ToString(),
                         "ProcessSignIn", Logger.LogInfo.LogType.Exception));
            }
        }
        #endregion
    }
}
