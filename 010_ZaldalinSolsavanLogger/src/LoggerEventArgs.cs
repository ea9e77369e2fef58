namespace Zaldalin.Solsavan.Logger
{
	using System;

	/// <summary>
	/// Carries the LogInfo for one entry to OnLogReady handlers.
	/// </summary>
	public class LoggerEventArgs : EventArgs
	{
		public LogInfo Info { get; private set; }

		public LoggerEventArgs(LogInfo info)
		{
			this.Info = info;
		}
	}
}
