/*
 * Tests the session log by loading the built CellularMeter.exe from the folder named in this
 * assembly's "CellularMeterFolder" metadata and reaching DataCollector only by reflection. Each
 * test creates collectors with a private temporary folder as the current directory, calls
 * SaveBase, then polls that folder's files until the expected lines appear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The session log as the screens write it: DataCollector from the built CellularMeter.exe,
    /// loaded here without its WPF parts, which the log does not touch.
    /// </summary>
    public class SessionLogTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, and
        /// Dispose deletes it with its contents.
        /// </summary>
        private readonly string work = Directory.CreateTempSubdirectory("sessionlog-").FullName;
        private readonly Type collectorType;

        public SessionLogTests()
        {
            string folder = typeof(SessionLogTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(a => a.Key == "CellularMeterFolder").Value;
            collectorType = Assembly.LoadFrom(Path.Combine(folder, "CellularMeter.exe")).GetType("CellularMeter.Engine.DataCollector");
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        [Fact]
        public void SavesFromManyScreensAtOnce_EachLineWrittenWhole()
        {
            object collector = StartSession();
            // Two hundred readings make each line long, so two writes that overlap would leave a
            // line that fails the pattern below.
            List<string> readings = Enumerable.Repeat("-76", 200).ToList();
            const int saves = 1000;
            for (int i = 0; i < saves; i++)
                Save(collector, "#ESCAN(EGSM900)", readings);

            string[] lines = WaitForLines(saves);

            // For two readings the expected line is "#ESCAN(EGSM900) " plus a time such as 12:3:45
            // plus ["-76","-76"]. The ^ and $ anchors reject any line that mixes two writes.
            string line = Regex.Escape("#ESCAN(EGSM900) ") + @"\d+:\d+:\d+ " + Regex.Escape("[" + string.Join(",", readings.Select(r => "\"" + r + "\"")) + "]");
            Assert.Equal(saves, lines.Length);
            Assert.All(lines, l => Assert.Matches("^" + line + "$", l));
        }

        [Fact]
        public void SessionStartedInTheSameMinute_KeepsTheLinesOfTheOneBefore()
        {
            Save(StartSession(), "#FIRST", new List<string> { "-80" });
            WaitForLines(1);

            Save(StartSession(), "#SECOND", new List<string> { "-90" });
            string[] lines = WaitForLines(2);

            Assert.Contains(lines, l => l.StartsWith("#FIRST "));
            Assert.Contains(lines, l => l.StartsWith("#SECOND "));
        }

        /// <summary>
        /// Creates the collector as MainView does; its file is opened in the folder the program starts in.
        /// </summary>
        private object StartSession()
        {
            string started = Directory.GetCurrentDirectory();
            // The current directory is shared by the whole process, so the finally block restores
            // it even when the constructor throws.
            Directory.SetCurrentDirectory(work);
            try
            {
                return Activator.CreateInstance(collectorType);
            }
            finally
            {
                Directory.SetCurrentDirectory(started);
            }
        }

        private void Save(object collector, string prefix, List<string> readings)
        {
            collectorType.GetMethod("SaveBase").Invoke(collector, new object[] { prefix, readings, null });
        }

        /// <summary>
        /// The non-empty lines of every log file, once there are at least the given count or 30 s have passed.
        /// </summary>
        private string[] WaitForLines(int count)
        {
            string[] lines = null;
            Stopwatch waited = Stopwatch.StartNew();
            while (waited.Elapsed < TimeSpan.FromSeconds(30))
            {
                lines = Directory.GetFiles(work).SelectMany(file =>
                {
                    // FileShare.ReadWrite lets the file be read while the collector may still have
                    // it open for writing.
                    using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        return reader.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l != "").ToArray();
                }).ToArray();
                if (lines.Length >= count)
                    break;
                Thread.Sleep(100);
            }
            // After 30 s the lines read so far are returned, even if there are fewer than asked
            // for, and the count assertions then fail.
            return lines;
        }
    }
}
