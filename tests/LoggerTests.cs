using System;
using System.IO;
using System.Text.RegularExpressions;
using QuameLor.Core;
using QuameLor.Core.Logging;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the logger once, with a pre-log buffer written both before and after the first file
    /// record (as the program starts it). No custom log file is set, so the logger picks its file
    /// in the home folder.
    /// </summary>
    public class LoggerFixture : IDisposable
    {
        public const string BufferedLine = "line logged before the log file was known";

        public LoggerFixture()
        {
            Util.Initialize("Tests");
            Util.SetCallingApp(eCallingApp.eToken);
            RegistrySettings.LogEnabled = true;

            Logger.InitPreLogBuffer(Logger.PreLogBufferOutputType.Both);
            Logger.Log(BufferedLine);
            Logger.InitLogging("LoggerTests-" + Guid.NewGuid().ToString("N") + ".log", 1234, allowCustomLogFile: false);
        }

        public void Dispose()
        {
            string file = Logger.LogFile;
            Logger.Disable();
            if (file != null)
                File.Delete(file);
        }
    }

    [Collection("registry")]
    public class LoggerTests : IClassFixture<LoggerFixture>
    {
        public LoggerTests(LoggerFixture started)
        {
            RegistrySettings.LogEnabled = true;
        }

        [Fact]
        public void LogWritesToItsFileWithTheBufferBeforeAndAfterTheFirstRecord()
        {
            Logger.Log("a record");

            string text = File.ReadAllText(Logger.LogFile);
            Assert.Contains("a record", text);
            Assert.Equal(2, Regex.Matches(text, LoggerFixture.BufferedLine).Count);
        }

        [Fact]
        public void VerboseLevelMessagesAreLeftOut()
        {
            Logger.Log("debug level record", Logger.Verbosity.Debug);
            Logger.Log("info level record", Logger.Verbosity.Info);

            string text = File.ReadAllText(Logger.LogFile);
            Assert.DoesNotContain("debug level record", text);
            Assert.Contains("info level record", text);
        }
    }
}
