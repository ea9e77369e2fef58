using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Exceptions
{
    /// <summary>
    /// A request that failed. Callers also read it as its message text.
    /// </summary>
    public class RequestException : Exception
    {
        public RequestException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public static implicit operator string(RequestException e)
        {
            return e == null ? null : e.Message;
        }
    }
}
