namespace Zaldalin.Solsavan.Logger
{
	using System;

	/// <summary>
	/// Carries the LogInfo for one entry to OnLogReady handlers.
	/// </summary>
	public class LoggerEventArgs : EventArgs
	{
		public LogInfo Info { get; private set; }

		/// <summary>
		/// When the entry was made.
		/// </summary>
		public DateTime TimeStamp { get; private set; }

		/// <summary>
		/// The entry's text: its message, else its exception.
		/// </summary>
		public string LogMessage
		{
			get { return Info.Message ?? (Info.Exception == null ? null : Info.Exception.ToString()); }
		}

		public LoggerEventArgs(LogInfo info)
		{
			this.Info = info;
			this.TimeStamp = DateTime.Now;
		}

		/// <summary>
		/// An information entry with only its text.
		/// </summary>
		public LoggerEventArgs(string message)
			: this(new LogInfo(message, null))
		{
		}

		/// <summary>
		/// An entry passed on from another log event: its time and text, and its exception, which
		/// makes it an exception entry. isRelayed marks the entry as passed on.
		/// </summary>
		public LoggerEventArgs(DateTime timeStamp, string logMessage, Exception exception, bool isRelayed)
			: this(exception == null ? new LogInfo(logMessage, null) : new LogInfo(exception, null, LogInfo.LogType.Exception, logMessage))
		{
			this.TimeStamp = timeStamp;
		}
	}
}
