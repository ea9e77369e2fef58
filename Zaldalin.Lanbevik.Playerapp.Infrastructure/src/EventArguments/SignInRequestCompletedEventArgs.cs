using System;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The account server's answer to a sign-in and the fields sent, or the error.
    /// </summary>
    public class SignInRequestCompletedEventArgs : BaseEventArgs
    {
        public ApplicationAuthRelNotice Response { get; private set; }
        public SignInData Data { get; private set; }

        public SignInRequestCompletedEventArgs(ApplicationAuthRelNotice response, SignInData data)
        {
            Response = response;
            Data = data;
        }

        public SignInRequestCompletedEventArgs(Exception error)
            : base(error)
        {
        }
    }
}
