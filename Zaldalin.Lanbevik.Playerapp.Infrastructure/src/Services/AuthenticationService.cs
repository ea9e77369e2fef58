/*
 * Posts the user name, password and remember flag to the sign-in address given at construction,
 * and turns the reply into a SignInRequestCompleted event. Each SignInAsync call creates its own
 * RequestsService and subscribes a handler before posting, so the handler is in place when the
 * reply arrives. The handler parses the reply with CommandParsingService.ReadSignInResponse. A
 * transport error or a parse exception is logged through OnLogReady and reported as an event that
 * carries the error, instead of being thrown.
 */
using System;
using System.Collections.Generic;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.Logger;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Services
{
    /// <summary>
    /// Signs in against the account server's sign-in address. The answer's error code and message
    /// are empty when the sign-in succeeded.
    /// </summary>
    public class AuthenticationService : ILogReporter
    {
        private readonly Uri _signInUri;

        public event EventHandler<SignInRequestCompletedEventArgs> SignInRequestCompleted;
        public event EventHandler<SignOutRequestCompletedEventArgs> SignOutRequestCompleted;
        public event EventHandler<LoggerEventArgs> OnLogReady;

        public AuthenticationService(Uri signInUri)
        {
            _signInUri = signInUri;
        }

        public void SignInAsync(SignInData data)
        {
            var request = new RequestsService();
            request.PostResponseCompleted += (s, e) =>
            {
                SignInRequestCompletedEventArgs args;
                try
                {
                    // Rethrowing the transport error sends it down the same catch path as a parse
                    // failure, so both are logged and reported in the same way.
                    if (e.Error != null) throw e.Error;
                    SignInResponse r = CommandParsingService.ReadSignInResponse(e.Response);
                    bool ok = r.Status == SignInResponse.SignInResponseStatus.Success;
                    // On success, ErrorCode and ErrorMessage are blanked whatever the reply held.
                    // AuthId and Redirect are copied in every case, and the original SignInData
                    // travels with the result.
                    args = new SignInRequestCompletedEventArgs(new ApplicationAuthRelNotice { ErrorCode = ok ? string.Empty : r.ErrorCode, ErrorMessage = ok ? string.Empty : r.ErrorMessage, AuthId = r.AuthId, Redirect = r.RedirectUrl }, data);
                }
                catch (Exception ex)
                {
                    OnLogReady.IfNotNull(h => h(this, new LoggerEventArgs(new LogInfo(ex, "SignInAsync", LogInfo.LogType.Error))));
                    args = new SignInRequestCompletedEventArgs(ex);
                }
                // Raised once per reply, after either branch has set args; if there is no
                // subscriber, the result is dropped.
                SignInRequestCompleted.IfNotNull(h => h(this, args));
            };
            // Null fields become empty strings before escaping, so a missing user name is posted
            // as an empty value. RememberMe is sent as its ToString text.
            request.Post(_signInUri.AbsoluteUri, new Dictionary<string, string>
            {
                { "username", Uri.EscapeDataString(data.Username ?? string.Empty) },
                { "password", Uri.EscapeDataString(data.Password ?? string.Empty) },
                { "isRemember", data.RememberMe.ToString() }
            });
        }
    }
}
