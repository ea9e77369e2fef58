/*
 * Formats each message into a timestamped line and writes it to debug output or appends it to a
 * per-instance file under a root folder. The per-call destination overrides the Destination
 * property, and file-bound messages are dropped while no usable folder is set.
 */
namespace Zaldalin.Solsavan.Logger
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;

	public class SimpleLogger : ILogger
	{
		private string _guid;
		private string _rootLogFolder;

		#region properties

		public string RootLogFolder
		{
			get
			{
				return this._rootLogFolder;
			}

			set
			{
				// Any failure to check or create the folder, such as the constructor's empty path,
				// leaves the folder null.
				try
				{
					if (!Directory.Exists(value))
					{
						Directory.CreateDirectory(value);
					}
					_rootLogFolder = value;
				}
				catch
				{
					_rootLogFolder = null;
				}

			}
		}

		public LogDestination Destination { get; set; }

		#endregion

		#region ILogger Members

		private object _lock = new object();

		public SimpleLogger()
		{
			// Names this instance's log file, so separate loggers sharing a folder append to
			// separate files.
			this._guid = Guid.NewGuid().ToString();
			this.IsEnabled = true;
			this.RootLogFolder = string.Empty;
			this.Destination = LogDestination.DebugConsole;
		}

		public void Log(Exception exception, object sender = null, LogLevel level = LogLevel.Info, LogDestination? dest = null)
		{
			this.Log(exception.ToString(), sender, level, dest);
		}

		public void Log(string msg, object sender = null, LogLevel level = LogLevel.Info, LogDestination? dest = null)
		{

			if (!this.IsEnabled)
				return;

			// For example, a Warning from a string sender gives "<UTC
			// time>:Warning:[SENDER:System.String]:<msg>".
			var fmsg = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:[SENDER:{2}]:{3}", DateTime.UtcNow, level, (sender == null) ? "empty" : sender.GetType().ToString(), msg);

			LogDestination? actualDest = dest ?? this.Destination;

			if (actualDest == LogDestination.DebugConsole)
			{
				Debug.WriteLine(fmsg);
			}
			else if (actualDest == LogDestination.LocalFile)
			{
				if (!string.IsNullOrWhiteSpace(this.RootLogFolder))
				{

					var fileName = Path.Combine(this.RootLogFolder, string.Format(
						CultureInfo.InvariantCulture, "{0}.log", this._guid));

					try
					{
						// The lock is per instance, so it orders only this logger's appends.
						lock (this._lock)
						{
							using (var sw = File.AppendText(fileName))
							{
								sw.WriteLine(fmsg);
							}
						}
					}
					catch
					{
						Debug.WriteLine(fmsg); //fail-over
					}
				}
			}
		}

		public bool IsEnabled { get; set; }

		#endregion
	}

}
