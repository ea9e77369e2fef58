using System.Collections.Generic;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Solsavan.Logger;

namespace Zaldalin.Solsavan.EventBus
{
    /// <summary>
    /// The messages of the application's bus and the payload each carries.
    /// </summary>
    public static class EventMessages
    {
        /// <summary>
        /// A log entry from a control, with the control that made it.
        /// </summary>
        public static readonly EventMessage<KeyValuePair<ILogReporter, LoggerEventArgs>> UiControlLogMessage = new EventMessage<KeyValuePair<ILogReporter, LoggerEventArgs>>("UiControlLogMessage");

        /// <summary>
        /// A single track to stream now.
        /// </summary>
        public static readonly EventMessage<PlaylistItem> SingleStreamPlayMessage = new EventMessage<PlaylistItem>("SingleStreamPlayMessage");

        /// <summary>
        /// A sign-in ended: true when it succeeded.
        /// </summary>
        public static readonly EventMessage<bool> SigninClickMessage = new EventMessage<bool>("SigninClickMessage");
    }
}
