/*
 * Describes notification-bar messages. NotificationType maps several caller-facing names onto
 * LanbevikNotificationType values. Notification's nested classes inherit those constants, so
 * callers can also write names such as Notification.Type.Error. The constructors chain: the int
 * overloads cast to the enum, and the sender overloads call the basic constructor first and then
 * set MessageObject.
 */
using System.Windows;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Enums;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// The other names callers give the notification kinds, all LanbevikNotificationType values.
    /// </summary>
    public class NotificationType
    {
        /// <summary>
        /// Four of these names resolve to Error and only FileAlreadyExistandReplaceConfirmation
        /// resolves to YesNoDownloadMediaNoAds, so a MessageType comparison cannot tell the four
        /// Error names apart.
        /// </summary>
        public const LanbevikNotificationType Error = LanbevikNotificationType.Error;
        public const LanbevikNotificationType ErrorNotification = LanbevikNotificationType.Error;
        public const LanbevikNotificationType Notification = LanbevikNotificationType.Error;
        public const LanbevikNotificationType FileAlreadyExistinDownloads = LanbevikNotificationType.Error;
        public const LanbevikNotificationType FileAlreadyExistandReplaceConfirmation = LanbevikNotificationType.YesNoDownloadMediaNoAds;
    }

    /// <summary>
    /// A message for the notification bar, with its buttons and the object its OK acts on.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// Each empty subclass only adds a name. It inherits the const fields, which C# allows to
        /// be reached through a derived type, so Notification.LaunchType.Error,
        /// Notification.Type.Error and Notification.NotificationType.Error are the same value. The
        /// Objects. prefix is needed because inside Notification the plain name NotificationType
        /// would mean this nested class.
        /// </summary>
        public class NotificationType : Objects.NotificationType { }
        public class Type : Objects.NotificationType { }
        public class LaunchType : Objects.NotificationType { }

        public string MessageText { get; set; }
        public LanbevikNotificationType MessageType { get; set; }
        public string OkButtonText { get; set; }
        public string CancelButtonText { get; set; }
        public Visibility OkButtonVisibility { get; set; }
        public Visibility CancelButtonVisibility { get; set; }
        public object MessageObject { get; set; }

        public Notification(string message, LanbevikNotificationType type, string okText, string cancelText, Visibility okVisibility, Visibility cancelVisibility)
        {
            MessageText = message;
            MessageType = type;
            OkButtonText = okText;
            CancelButtonText = cancelText;
            OkButtonVisibility = okVisibility;
            CancelButtonVisibility = cancelVisibility;
        }

        /// <summary>
        /// The int is cast without a range check, so a number that matches no named
        /// LanbevikNotificationType member is kept as an unnamed enum value.
        /// </summary>
        public Notification(string message, int type, string okText, string cancelText, Visibility okVisibility, Visibility cancelVisibility)
            : this(message, (LanbevikNotificationType)type, okText, cancelText, okVisibility, cancelVisibility)
        {
        }

        public Notification(object sender, string message, LanbevikNotificationType type, string okText, string cancelText, Visibility okVisibility, Visibility cancelVisibility)
            : this(message, type, okText, cancelText, okVisibility, cancelVisibility)
        {
            // Set after the chained constructor has run; the two overloads without a sender leave
            // MessageObject null.
            MessageObject = sender;
        }

        public Notification(object sender, string message, int type, string okText, string cancelText, Visibility okVisibility, Visibility cancelVisibility)
            : this(sender, message, (LanbevikNotificationType)type, okText, cancelText, okVisibility, cancelVisibility)
        {
        }
    }
}
