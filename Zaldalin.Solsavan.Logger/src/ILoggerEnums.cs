namespace Zaldalin.Solsavan.Logger
{
	/// <summary>
	/// Types of levels of Logs
	/// </summary>
	public enum LogLevel
	{
		Info,
		Warning,
		Fatal,
	}

	/// <summary>
	/// Where an entry is written.
	/// </summary>
	public enum LogDestination
	{
		DebugConsole,
		LocalFile,
	}
}
