/*
 * Tests the simple logger's local-file output and the LogType names that share a value. A logger
 * pointed at a fresh folder writes one formatted line. Once disabled, it writes nothing more.
 */
using System;
using System.IO;
using Xunit;
using Zaldalin.Solsavan.Logger;

namespace Player.Tests.Logger
{
    public class SimpleLoggerTests
    {
        [Fact]
        public void LogToLocalFileWritesTheFormattedLine()
        {
            var folder = Path.Combine(Path.GetTempPath(), "logger-" + Guid.NewGuid());
            // A GUID-named folder means the test finds only the log file it creates.
            var logger = new SimpleLogger { RootLogFolder = folder, Destination = LogDestination.LocalFile };

            logger.Log("disk full", this, LogLevel.Warning);
            logger.IsEnabled = false;
            logger.Log("not written");

            var line = Assert.Single(File.ReadAllLines(Assert.Single(Directory.GetFiles(folder, "*.log"))));
            // The line ends with the level, the sender's full type name and the message, each
            // separated by colons.
            Assert.EndsWith(":Warning:[SENDER:Player.Tests.Logger.SimpleLoggerTests]:disk full", line);
        }

        [Fact]
        public void CallersLogTypeNamesMeanTheEntryKindsTheLogConsoleTellsApart()
        {
            // Pairs of names share a value, so either name logs the same kind of entry.
            Assert.Equal(LogInfo.LogType.Exception, LogInfo.LogType.Error);
            Assert.Equal(LogInfo.LogType.Information, LogInfo.LogType.INFO);
            Assert.Equal(LogInfo.LogType.Debug, LogInfo.LogType.Verbose);
            Assert.NotEqual(LogInfo.LogType.Information, LogInfo.LogType.Warning);
        }
    }
}
