/*
 * Checks what the library writes to its log file at a given level. Logged points the log at a
 * per-process temporary file and sets the level. It then runs an action and returns only the lines
 * appended during it, reading from the file's earlier length onward. Each test searches those
 * lines for messages that the level should let through or keep out.
 */
using System;
using System.Diagnostics;
using System.IO;
using GaltaVex;
using Xunit;
using static CrystalNET.Tests.Reports;

namespace CrystalNET.Tests
{
    // The log stream is opened once a process, so these tests share one file.
    public class LogTests
    {
        /// <summary>
        /// The process id keeps separate test runs apart, while every test in one run appends to
        /// this same file.
        /// </summary>
        static readonly string LogFile = Path.Combine(Path.GetTempPath(), "CrystalNET.Tests." + Process.GetCurrentProcess().Id + ".log");

        // The lines that reach the log at the given level while action runs.
        static string[] Logged(LOG_LEVEL level, Action action)
        {
            GaltaVex.CrystalNET report = new GaltaVex.CrystalNET();
            report.setLogFileName(LogFile);
            report.setLogLevel(level);
            // This is the file's length before the action, or 0 when no earlier test has created
            // the file; only bytes past this offset are returned.
            long start = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            try
            {
                action();
            }
            finally
            {
                // The level is reset in finally, so it is restored even when the action throws.
                report.setLogLevel(LOG_LEVEL.FATAL);
            }
            // FileShare.ReadWrite lets this read open the file while the library's own stream may
            // still have it open for writing.
            using (FileStream log = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Position = start;
                // Splitting on '\n' leaves an empty last element when the text ends in a newline;
                // the assertions only search the array, so it does no harm.
                return new StreamReader(log).ReadToEnd().Split('\n');
            }
        }

        [Fact]
        public void LinesAtOrAboveTheLevelReachTheLogFile()
        {
            string[] log = Logged(LOG_LEVEL.DEBUG, delegate
            {
                GaltaVex.CrystalNET report = Open();
                report.ClearParameters();
                Assert.Throws<Exception>(() => report.Load("no-such-report.rpt"));
            });

            Assert.Contains(log, l => l.Contains("ClearCurrentValues(\"Region\")"));
            Assert.Contains(log, l => l.Contains("Error when load a report no-such-report.rpt"));
            // The open-report message is expected to stay out of a log at DEBUG level.
            Assert.DoesNotContain(log, l => l.Contains("open report"));
        }

        [Fact]
        public void MoreThanTenLoadsCollectGarbageOnTheCallingThreadUnlessSuspended()
        {
            GaltaVex.CrystalNET report = new GaltaVex.CrystalNET();
            Action loads = delegate
            {
                // Twelve loads pass the threshold of ten named by the test, so at least one
                // collection message should appear.
                for (int i = 0; i < 12; i++)
                    report.Load(Sample);
            };

            Assert.Contains(Logged(LOG_LEVEL.TRACE, loads), l => l.EndsWith("start GC in main thread"));
            // The flag is cleared in finally, so a failed assertion does not leave collection
            // suspended for the tests that follow.
            report.GCSuspended = true;
            string[] log;
            try
            {
                log = Logged(LOG_LEVEL.TRACE, loads);
            }
            finally
            {
                report.GCSuspended = false;
            }
            Assert.Contains(log, l => l.EndsWith("CallGCCollect but GCSuspended"));
            Assert.DoesNotContain(log, l => l.Contains("start GC"));
        }
    }
}
