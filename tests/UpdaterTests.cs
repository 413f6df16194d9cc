/*
 * Runs the built Updater.exe under mono as a child process against a separate update server
 * process, each in its own temporary folder, and checks the files and console text it leaves
 * behind. Each test first fills the app and server folders, then StartServer launches the server
 * and waits for its ready line, and RunUpdater runs the Updater through it. The server's console
 * lines are gathered into serverLog on another thread, which is why that list is read under a
 * lock. Dispose stops the server and deletes the whole temporary tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs Updater.exe as its users run it: a process in an app folder, here under mono, with an
    /// empty standard input, against the update server stand-in on a loopback port.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own fresh temporary
        /// root that holds both the app and server folders.
        /// </summary>
        private readonly string work = Directory.CreateTempSubdirectory("updater-").FullName;
        private readonly string app;
        private readonly string server;
        private readonly List<string> serverLog = new List<string>();
        private Process serverProcess;

        public UpdaterTests()
        {
            app = Directory.CreateDirectory(Path.Combine(work, "app")).FullName;
            server = Directory.CreateDirectory(Path.Combine(work, "server")).FullName;
        }

        public void Dispose()
        {
            // Kill is called only while the server is still running, because some tests never
            // start it.
            if (serverProcess != null && !serverProcess.HasExited)
                serverProcess.Kill();
            Directory.Delete(work, true);
        }

        [Fact]
        public void NewerVersion_DownloadsListedFiles_SkipsEntryOutsideAppFolder()
        {
            File.WriteAllText(Path.Combine(app, "version"), "1");
            File.WriteAllText(Path.Combine(app, "CellularMeter.exe"), "old");
            // The server version ends in CRLF and the file list is CRLF-separated, so the Updater
            // must cope with Windows line endings.
            WriteServerFile("version", "2\r\n");
            WriteServerFile("files", "CellularMeter.exe\r\nversion\r\n../outside.txt\r\n");
            WriteServerFile("updates/CellularMeter.exe", "new program");
            WriteServerFile("updates/version", "2");
            WriteServerFile("updates/../outside.txt", "must not land");

            string output = RunUpdater(StartServer());

            Assert.Equal("new program", File.ReadAllText(Path.Combine(app, "CellularMeter.exe")));
            Assert.Equal("2", File.ReadAllText(Path.Combine(app, "version")));
            Assert.Contains("Пропускаю файл вне папки приложения: ../outside.txt", output);
            Assert.False(File.Exists(Path.Combine(work, "outside.txt")));
            Assert.EndsWith("Обновление завершено!", output.TrimEnd());
        }

        [Fact]
        public void ListedFileMissingOnServer_KeepsOldFileAndVersion_SaysUpdateFailed()
        {
            File.WriteAllText(Path.Combine(app, "version"), "1");
            File.WriteAllText(Path.Combine(app, "CellularMeter.exe"), "old");
            WriteServerFile("version", "2");
            WriteServerFile("files", "CellularMeter.exe\r\nversion\r\n");
            // The listed CellularMeter.exe has no server file, so one download fails and the whole
            // update must be rolled back.
            WriteServerFile("updates/version", "2");

            string output = RunUpdater(StartServer());

            Assert.Equal("old", File.ReadAllText(Path.Combine(app, "CellularMeter.exe")));
            Assert.Equal("1", File.ReadAllText(Path.Combine(app, "version")));
            Assert.Contains("Не удалось загрузить все файлы обновления!", output);
            Assert.DoesNotContain("Обновление завершено!", output);
        }

        [Fact]
        public void SameVersion_SaysUpToDate_DownloadsNothing()
        {
            File.WriteAllText(Path.Combine(app, "version"), "2");
            WriteServerFile("version", "2");
            WriteServerFile("files", "CellularMeter.exe");
            WriteServerFile("updates/CellularMeter.exe", "new program");

            string output = RunUpdater(StartServer());

            Assert.Contains("Установлена актуальная версия!", output);
            Assert.False(File.Exists(Path.Combine(app, "CellularMeter.exe")));
            // Only the version is checked, so the file list must never be requested.
            Assert.DoesNotContain(ServerRequests(), line => line.Contains("/files/windows/files"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("два")]
        public void UnreadableLocalVersion_SaysSo_AsksNoServer(string localVersion)
        {
            // A null case leaves the app with no version file at all.
            if (localVersion != null)
                File.WriteAllText(Path.Combine(app, "version"), localVersion);
            WriteServerFile("version", "2");

            string output = RunUpdater(StartServer());

            Assert.Contains("Не удалось распознать текущую версию приложения!", output);
            // Server output arrives asynchronously, so this pause gives any request the Updater
            // made time to reach serverLog before asserting it is empty.
            Thread.Sleep(300);
            Assert.Empty(ServerRequests());
        }

        [Fact]
        public void NoServerListening_SaysConnectionFailed()
        {
            File.WriteAllText(Path.Combine(app, "version"), "1");

            // A freshly released port has no listener, so the proxied connection is refused.
            string output = RunUpdater(FreePort());

            Assert.Contains("Не удалось получить информацию о текущей версии приложения!", output);
            Assert.DoesNotContain("Начинаю обновление...", output);
        }

        private void WriteServerFile(string path, string content)
        {
            string full = Path.Combine(server, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, content);
        }

        private List<string> ServerRequests()
        {
            lock (serverLog)
                return serverLog.Where(line => line.StartsWith("GET ")).ToList();
        }

        private int StartServer()
        {
            int port = FreePort();
            var listening = new ManualResetEventSlim();
            // The handler is attached and the process started afterwards, so no early output line
            // is missed.
            serverProcess = Mono(ExePath("UpdateServerExe"), server + " " + port, work, null);
            serverProcess.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                lock (serverLog)
                    serverLog.Add(e.Data);
                if (e.Data.StartsWith("Listening on"))
                    listening.Set();
            };
            serverProcess.Start();
            serverProcess.BeginOutputReadLine();
            // The Updater must not run before the server has bound its port, so its "Listening on"
            // line is awaited.
            Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "the update server did not start");
            return port;
        }

        private string RunUpdater(int port)
        {
            Process updater = Mono(ExePath("UpdaterExe"), "", app, "http://127.0.0.1:" + port);
            updater.Start();
            // Closing input gives the Updater an empty standard input, so any console read ends at
            // once instead of waiting on the test.
            updater.StandardInput.Close();
            // Output is read to the end before waiting for exit, so a full pipe buffer cannot
            // stall the child.
            string output = updater.StandardOutput.ReadToEnd();
            Assert.True(updater.WaitForExit(60000), "the Updater did not end");
            return output;
        }

        private static Process Mono(string exe, string arguments, string folder, string proxy)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            // UTF-8 console output is forced so the Cyrillic messages decode correctly with
            // StandardOutputEncoding.
            info.Environment["LANG"] = "C.UTF-8";
            info.Environment.Remove("no_proxy");
            info.Environment.Remove("NO_PROXY");
            if (proxy != null)
                info.Environment["http_proxy"] = proxy;
            else
                info.Environment.Remove("http_proxy");
            return new Process { StartInfo = info };
        }

        private static string ExePath(string key)
        {
            // Executable paths come from AssemblyMetadata attributes on the test assembly; Single
            // throws if the key is missing or repeated.
            return typeof(UpdaterTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port, which is read and then released for
            // the child process to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
