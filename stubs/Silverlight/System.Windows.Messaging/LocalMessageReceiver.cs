// Stand-in for the Silverlight runtime (System.Windows.Messaging): receives messages that another
// Silverlight application on this machine sends to a name. Names are held per process; a message is
// delivered through Deliver (what a sender does) and its answer is the receiver's Response.
using System.Collections.Generic;

namespace System.Windows.Messaging
{
    public sealed class MessageReceivedEventArgs : EventArgs
    {
        internal MessageReceivedEventArgs(string receiverName, string message)
        {
            ReceiverName = receiverName;
            Message = message;
        }

        public string ReceiverName { get; private set; }
        public string Message { get; private set; }
        public string Response { get; set; }
    }

    public class ListenFailedException : InvalidOperationException
    {
        public ListenFailedException(string message) : base(message)
        {
        }
    }

    public sealed class LocalMessageReceiver : IDisposable
    {
        private static readonly Dictionary<string, LocalMessageReceiver> _listening = new Dictionary<string, LocalMessageReceiver>();

        public LocalMessageReceiver(string receiverName)
        {
            if (string.IsNullOrEmpty(receiverName))
            {
                throw new ArgumentException("A receiver name is needed.", "receiverName");
            }
            ReceiverName = receiverName;
        }

        public string ReceiverName { get; private set; }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Starts listening; fails when another receiver already listens under this name.
        /// </summary>
        public void Listen()
        {
            lock (_listening)
            {
                if (_listening.TryGetValue(ReceiverName, out var other) && other != this)
                {
                    throw new ListenFailedException("The receiver name '" + ReceiverName + "' is already in use.");
                }
                _listening[ReceiverName] = this;
            }
        }

        public void Dispose()
        {
            lock (_listening)
            {
                if (_listening.TryGetValue(ReceiverName, out var other) && other == this)
                {
                    _listening.Remove(ReceiverName);
                }
            }
        }

        /// <summary>
        /// Sends a message to the receiver listening under the name (what a LocalMessageSender does) and
        /// returns its response; null when nobody listens.
        /// </summary>
        public static string Deliver(string receiverName, string message)
        {
            LocalMessageReceiver receiver;
            lock (_listening)
            {
                _listening.TryGetValue(receiverName, out receiver);
            }
            if (receiver == null)
            {
                return null;
            }
            var e = new MessageReceivedEventArgs(receiverName, message);
            receiver.MessageReceived?.Invoke(receiver, e);
            return e.Response;
        }
    }
}
