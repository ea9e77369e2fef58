using System;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Exceptions;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A request's answer: the address asked, the answer's text (Response, also read as Result), or the error.
    /// </summary>
    public class PostGetRequestCompletedEventArgs : EventArgs
    {
        public string Address { get; private set; }
        public string Response { get; private set; }
        public RequestException Error { get; private set; }

        public string Result { get { return Response; } }

        public PostGetRequestCompletedEventArgs(string address, string response, RequestException error)
        {
            Address = address;
            Response = response;
            Error = error;
        }
    }
}
