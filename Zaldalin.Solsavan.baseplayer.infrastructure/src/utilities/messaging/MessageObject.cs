/*
 * Holds one message as plain data: its text, a MessagingHelper.MessageTypes category and a
 * timestamp, all settable after creation.
 */
namespace Zaldalin.Solsavan.baseplayer.infrastructure.utilities.messaging
{
	public class MessageObject
	{
		private string _messageField;
		private MessagingHelper.MessageTypes _typeField;
		private System.DateTime _timeField;
		public string Message
		{
			get
			{
				return _messageField;
			}
			set
			{
				_messageField = value;
			}
		}
		public Zaldalin.Solsavan.baseplayer.infrastructure.utilities.messaging.MessagingHelper.MessageTypes Type
		{
			get
			{
				return _typeField;
			}
			set
			{
				_typeField = value;
			}
		}
		public System.DateTime Time
		{
			get
			{
				return _timeField;
			}
			set
			{
				_timeField = value;
			}
		}
		/// <summary>
		/// A new object has a blank message of type Empty and is stamped in UTC when constructed,
		/// not when its fields are set.
		/// </summary>
		public MessageObject()
		{
			Message = string.Empty;
			Type = MessagingHelper.MessageTypes.Empty;
			Time = System.DateTime.UtcNow;
		}
	}
}
