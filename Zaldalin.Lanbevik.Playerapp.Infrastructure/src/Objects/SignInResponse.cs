/*
 * A plain holder of settable properties with no behaviour of its own.
 */
using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// The account server's answer to sign-in, sign-up, session check, forgotten password and
    /// invitation code.
    /// </summary>
    public class SignInResponse
    {
        /// <summary>
        /// success and error share the values of Success and Fail, so Enum.Parse gives the same
        /// status for either spelling.
        /// </summary>
        public enum SignInResponseStatus { Success, Fail, success = Success, error = Fail }

        public SignInResponseStatus Status { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string AuthId { get; set; }
        public string Username { get; set; }
        public Uri FlagImageUrl { get; set; }
        public string CountryDisplayName { get; set; }
        public string UserIP { get; set; }
        /// <summary>
        /// Nullable, so null means no value was set, apart from an explicit false;
        /// IsInvitationRequired works the same way.
        /// </summary>
        public bool? IsAvailable { get; set; }
        public bool? IsInvitationRequired { get; set; }
        public Uri RedirectUrl { get; set; }
    }
}
