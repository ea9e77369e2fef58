// Stand-in for the Silverlight runtime (System.Windows.Messaging): receives messages that another
// Silverlight application on this machine sends to a name. A name is held machine-wide (a locked file
// in the temp folder), so a second program listening under it fails; a message is delivered in this
// process through Deliver (what a sender does) and its answer is the receiver's Response.
using System.Collections.Generic;
using System.IO;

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
        private FileStream _name;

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
                try
                {
                    if (_listening.TryGetValue(ReceiverName, out var other) && other != this)
                    {
                        throw new IOException();
                    }
                    _name = _name ?? new FileStream(Path.Combine(Path.GetTempPath(), "silverlight-receiver-" + Uri.EscapeDataString(ReceiverName)), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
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
                _name?.Dispose();
                _name = null;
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
