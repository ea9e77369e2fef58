using System;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The account server's answer to a sign-out, or the error.
    /// </summary>
    public class SignOutRequestCompletedEventArgs : BaseEventArgs
    {
        public ApplicationAuthRelNotice Response { get; private set; }

        public SignOutRequestCompletedEventArgs(ApplicationAuthRelNotice response)
        {
            Response = response;
        }

        public SignOutRequestCompletedEventArgs(Exception error)
            : base(error)
        {
        }
    }
}
