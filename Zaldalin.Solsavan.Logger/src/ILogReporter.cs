namespace Zaldalin.Solsavan.Logger
{
	using System;

	/// <summary>
	/// Defines the different ways to log things
	/// </summary>
	public interface ILogReporter
	{
		/// <summary>
		/// Occurs when [on log ready].
		/// </summary>
		event EventHandler<LoggerEventArgs> OnLogReady;
	}
}
