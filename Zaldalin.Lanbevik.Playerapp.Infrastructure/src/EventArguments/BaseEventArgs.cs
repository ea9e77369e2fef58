using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The base of the services' completion arguments: the error, or null on success.
    /// </summary>
    public class BaseEventArgs : EventArgs
    {
        public Exception Error { get; private set; }

        public BaseEventArgs()
        {
        }

        public BaseEventArgs(Exception error)
        {
            Error = error;
        }
    }
}
