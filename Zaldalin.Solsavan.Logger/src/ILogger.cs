namespace Zaldalin.Solsavan.Logger
{
	using System;

	/// <summary>
	/// Defines the different ways to log things
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Default target, used when a Log call passes no destination.
		/// </summary>
		LogDestination Destination { get; set; }

		/// <summary>
		/// Folder for file logging; without a usable folder, file-destined entries are not written.
		/// </summary>
		string RootLogFolder { get; set; }

		/// <summary>
		/// Logs the error.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="sender">The sender.</param>
		/// <param name="level">The level.</param>
		void Log(Exception exception, object sender = null, LogLevel level = LogLevel.Info, LogDestination? dest = null);

		/// <summary>
		/// Logs the error.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		/// <param name="sender">The sender.</param>
		/// <param name="level">The level.</param>
		void Log(string msg, object sender = null, LogLevel level = LogLevel.Info, LogDestination? dest = null);

		/// <summary>
		/// Gets or sets a value indicating whether this instance is enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
		/// </value>
		bool IsEnabled { get; set; }
	}
}
