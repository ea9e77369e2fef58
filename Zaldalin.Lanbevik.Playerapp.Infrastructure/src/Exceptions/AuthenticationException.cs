using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Exceptions
{
    /// <summary>
    /// A command the account's state does not allow.
    /// </summary>
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message)
            : base(message)
        {
        }
    }
}
