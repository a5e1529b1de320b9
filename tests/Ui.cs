using MusicBox.Properties;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MusicBox.Tests
{
    /// <summary>
    /// Drives the program's windows on the test's thread as a user would, with no one at the screen.
    /// </summary>
    static class Ui
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Runs start, then pumps this thread's messages until done holds. Meanwhile every message box
        /// gets the button named by answer (else its only button) and its text is returned, and every
        /// file or folder dialog chooses path.
        /// </summary>
        public static List<string> Run(Action start, Func<bool> done = null, DialogResult answer = DialogResult.Yes, string path = null)
        {
            var texts = new List<string>();
            using var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (_, _) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    var buttons = form.Controls.OfType<Button>().ToList();
                    var owner = form.GetType().GetField("owner", Private)?.GetValue(form);
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        texts.Add((string)form.GetType().GetField("msgbox_text", Private).GetValue(form));
                        (buttons.FirstOrDefault(b => b.Text == answer.ToString()) ?? buttons[0]).PerformClick();
                    }
                    else if (owner is FolderBrowserDialog folder)
                        folder.SelectedPath = path;
                    else if (owner is FileDialog file)
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(file)).Text = path;
                    else
                        continue;
                    buttons.FirstOrDefault(b => b.Text is "OK" or "Open" or "Save")?.PerformClick();
                }
            };
            timer.Start();
            start();
            Pump(done ?? (() => true));
            return texts;
        }

        /// <summary>Pumps this thread's messages until done holds, for 30 seconds at most.</summary>
        public static void Pump(Func<bool> done)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done(), "timed out");
        }

        public static T Find<T>(Control parent, string name) where T : Control
            => (T)parent.Controls.Find(name, true).Single();

        public static void Click(Control parent, string button) => Find<Button>(parent, button).PerformClick();

        /// <summary>Writes a silent mono WAV file of the given length.</summary>
        public static string Wav(string path, int seconds)
        {
            using var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1));
            writer.Write(new byte[seconds * 16000], 0, seconds * 16000);
            return path;
        }

        public static string TempDir()
            => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "musicbox-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>A file or folder beside the program, removed first.</summary>
        public static string Fresh(string name)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            if (Directory.Exists(path)) Directory.Delete(path, true);
            File.Delete(path);
            return path;
        }
    }

    /// <summary>
    /// The stand-in servers (stubs/server.py) on a free loopback port, with the program's web
    /// settings pointed at them.
    /// </summary>
    sealed class StubServer : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public readonly string Url, Received = Ui.TempDir();
        readonly Process process;

        public StubServer(string version = "0.0.0")
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";
            process = Process.Start(new ProcessStartInfo("python3",
                $"\"{Root}/stubs/server.py\" --port {port} --reports \"{Received}\" --version {version} --updater \"{Root}/stubs/FennozoUpdater/bin/Debug/net48/FennozoUpdater.exe\"")
            { UseShellExecute = false });
            Settings.Default["ReportURL"] = Url + "assets/php/api.php";
            Settings.Default["UpdaterFilesURL"] = Url + "files/updater.zip";
            Settings.Default["UpdateURL"] = Url + "files/win/current.json";
            Environment.SetEnvironmentVariable("YANDEX_MUSIC_API", Url);
            Ui.Pump(() =>
            {
                try { using var client = new TcpClient("127.0.0.1", port); return true; }
                catch (SocketException) { return false; }
            });
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
