/*
 * Adds to MainPage an enumeration of processing kinds and the completion handler for an invitation
 * code post request. The handler runs on the nested InvitationCodeRequest helper, which reports
 * back through its Page.
 */
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        #region Enums

        public enum ProcessingType
        {
            None,
            FeaturedRadio,
            CreateRadio,
            RecentlyVisitedRadio,
            RadioVisited,
            RadioBookmark,
            RadioSuggested,
            Play
        }

        #endregion Enums
        #region Nested types

        private sealed partial class InvitationCodeRequest
        {
            /// <summary>
            /// Ignores completions unless _isProcessResponse is set. The request is marked as
            /// received before the response is checked, so a null response also counts as an
            /// answer. A non-null response is logged at debug level and handed to
            /// ProcessInvitationCodeResponse, and then the sign-in busy indicator is hidden. A null
            /// response is logged and an unable-to-connect notification with an OK button is added
            /// instead; this branch leaves the busy indicator as it is.
            /// </summary>
            public void _serviceHelper_PostRequestCompleted(object requestsender, PostGetRequestCompletedEventArgs requeste)
            {
                if (_isProcessResponse)
                {
                    _isResponseReceived = true;
                    if (requeste.Response != null)
                    {
                        Page.DoLog(new LogInfo(requeste.Response, "ProcessInvitationCode", LogInfo.LogType.DEBUG, ""));
                        Page.ProcessInvitationCodeResponse(requeste.Response);
                        Page.HideSigninBusyIndicator();
                    }
                    else
                    {
                        Page.DoLog(new LogInfo("Null response recieved", "ProcessInvitationCode", LogInfo.LogType.DEBUG, ""));
                        Notification notification = new Notification(ApplicationStrings.UnabletoConnectServerText, 1, ApplicationStrings.OkText, "", Visibility.Visible,
                            Visibility.Collapsed);
                        Page.AddNewNotification(notification);
                    }
                }
            }
        }

        #endregion Nested types
    }
}
