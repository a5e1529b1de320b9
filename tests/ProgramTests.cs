/*
 * Exercises the program end to end through its real windows. Each test starts a local server
 * process with StubServer, which points the program's report, update and music-service settings at
 * loopback. It then drives forms with Ui.Run, Ui.Click and Ui.Pump: a timer answers message boxes
 * and file dialogs and collects their texts for the assertions. Tests share files beside the
 * program (the debug log, the reports and updates folders, the update config, the updater
 * executable) and the static Settings.Default, so each test first clears what it relies on, and
 * tests run one at a time.
 */
using MusicBox.Core;
using MusicBox.Properties;
using MusicBox.YandexMusic;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MusicBox.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The program's own folder, where the log, saved reports and update files are written.
        /// </summary>
        static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void MainWindowHasMenuStatusStripAndLogsToDebugLog()
        {
            var form = new Form1();
            Assert.Equal("MusicBox", form.Text);
            Assert.Single(form.Controls.OfType<StatusStrip>());
            Assert.Equal("MusicBox - Отправить отчет", new SendReportForm(form).Text);

            // Matches finds each entry anywhere in the file, so whatever earlier tests left in the
            // log does not affect these checks.
            Form1.Logger.Info("info line");
            Form1.Logger.Warninig(new Exception("warning line"));
            Form1.Logger.Error("error line");
            var log = File.ReadAllText(Path.Combine(Base, "log", "debug.log"));
            Assert.Matches(@"\[INFO\] info line", log);
            Assert.Matches(@"\[WARNING\] System.Exception: warning line", log);
            Assert.Matches(@"\[ERROR\] error line", log);
        }

        /// <summary>
        /// Opens a report window over a new main window and fills its name, contact and message
        /// fields. Run has no done condition here, so it returns as soon as Show does, and texts
        /// holds only message boxes raised inside Show, such as the offer to resend saved reports,
        /// answered with answer.
        /// </summary>
        static SendReportForm ReportForm(string name, string contact, out List<string> texts, DialogResult answer = DialogResult.Yes)
        {
            var form = new SendReportForm(new Form1());
            texts = Ui.Run(form.Show, answer: answer);
            Ui.Find<TextBox>(form, "textBox1").Text = name;
            Ui.Find<TextBox>(form, "textBox2").Text = contact;
            Ui.Find<RichTextBox>(form, "richTextBox1").Text = "message";
            return form;
        }

        [Fact]
        public void ReportWithLogReachesEndpoint()
        {
            // Clears saved unsent reports so the window does not offer to resend them when it
            // opens.
            Ui.Fresh("reports");
            using var server = new StubServer();
            Form1.Logger.Info("report log");
            var form = ReportForm("Иван", "ivan@example.org", out _);
            // The send and its success box both happen inside the click; the box's own modal loop
            // lets the Run timer press its button.
            var texts = Ui.Run(() => Ui.Click(form, "button1"));

            Assert.Equal(new[] { "Сообщение отправлено успешно" }, texts);
            Assert.True(form.IsDisposed);
            var report = JObject.Parse(File.ReadAllText(Directory.GetFiles(server.Received).Single()));
            Assert.Equal("Иван", report["name"]);
            Assert.Equal("placeholder", report["auth"]);
            // The log field is the whole debug log, Base64 encoded, so decoding it must give the
            // file's exact bytes.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Base, "log", "debug.log")), Convert.FromBase64String((string)report["log"]));

            File.Delete(Path.Combine(Base, "log", "debug.log"));
            form = ReportForm("Иван", "ivan@example.org", out _);
            Assert.Equal(new[] { "Сообщение отправлено успешно" }, Ui.Run(() => Ui.Click(form, "button1")));
            // With the log file deleted, the report still goes out and carries an empty log field.
            // Max picks by name between the two received files, and the check expects the later
            // report.
            Assert.Equal("", JObject.Parse(File.ReadAllText(Directory.GetFiles(server.Received).Max()))["log"]);
        }

        [Fact]
        public void ReportNeedsNameAndContactIsSavedWhenUnsentAndResentLater()
        {
            var reports = Ui.Fresh("reports");
            string url;
            // Starting and disposing a server leaves the settings pointing at a port where nothing
            // listens, so the next send fails.
            using (var stopped = new StubServer()) url = stopped.Url;
            // A name of one space counts as missing. Only the first missing field turns pink per
            // click: first the name, then the contact once a name is entered.
            var form = ReportForm(" ", "", out _);
            Ui.Click(form, "button1");
            Assert.Equal(Color.Pink, Ui.Find<TextBox>(form, "textBox1").BackColor);
            Assert.NotEqual(Color.Pink, Ui.Find<TextBox>(form, "textBox2").BackColor);
            Ui.Find<TextBox>(form, "textBox1").Text = "Иван";
            Ui.Click(form, "button1");
            Assert.Equal(Color.Pink, Ui.Find<TextBox>(form, "textBox2").BackColor);

            Ui.Find<TextBox>(form, "textBox2").Text = "tg";
            Ui.Find<CheckBox>(form, "checkBox1").Checked = false;
            var texts = Ui.Run(() => Ui.Click(form, "button1"));
            // The failure box offers to save; the default Yes answer writes one .report file into
            // reports.
            Assert.StartsWith("Произошла ошибка при отправке сообщения\nСохранить", texts[0]);
            var saved = JObject.Parse(File.ReadAllText(Directory.GetFiles(reports, "*.report").Single()));
            Assert.Equal(new[] { "name", "contact", "message", "log" }, saved.Properties().Select(p => p.Name));
            Assert.Equal("tg", saved["contact"]);
            // An unparseable file is added beside the saved report, so the next window counts 2.
            // Afterwards the folder is empty, yet only the one valid report reaches the server.
            File.WriteAllText(Path.Combine(reports, "broken.report"), "{not json");

            using var server = new StubServer();
            ReportForm("", "", out texts);
            Assert.Equal("Обнаружено 2 не отправленных файла(ов) сообщений. Попробовать отправить их?", texts[0]);
            Assert.Empty(Directory.GetFiles(reports));
            Assert.Equal("Иван", JObject.Parse(File.ReadAllText(Directory.GetFiles(server.Received).Single()))["name"]);
        }

        /// <summary>
        /// Reads the first status-strip item, where the update check shows its state.
        /// </summary>
        static string Status(Form1 form) => Ui.Find<StatusStrip>(form, "statusStrip1").Items[0].Text;

        /// <summary>
        /// Fresh deletes a name whether it is a folder or a file, so one helper covers the updates
        /// folder, the config and the executable.
        /// </summary>
        static void ResetUpdates()
        {
            Ui.Fresh("updates");
            Ui.Fresh("UpdateConfig.json");
            Ui.Fresh("FennozoUpdater.exe");
        }

        [Fact]
        public void NewerVersionIsDownloadedAndUpdaterStarted()
        {
            ResetUpdates();
            // The server advertises version 99.0, newer than the program, so showing the main
            // window finds an update.
            using var server = new StubServer("99.0");
            var form = new Form1();
            try
            {
                // After Yes, the window downloads the update, writes UpdateConfig.json, starts the
                // updater and disposes itself, which ends the wait.
                var texts = Ui.Run(form.Show, () => form.IsDisposed);
                Assert.Equal(new[] { "Найдена новая версия. Скачать и обновить?" }, texts);
                Assert.True(form.ForceClose);
                var config = JObject.Parse(File.ReadAllText(Path.Combine(Base, "UpdateConfig.json")));
                Assert.Equal("MusicBox", config["program"]);
                Assert.True(File.Exists(Path.Combine(Base, "FennozoUpdater.exe")));
                var current = JObject.Parse(new HttpClient().GetStringAsync(server.Url + "files/win/current.json").Result);
                using var md5 = MD5.Create();
                var hash = md5.ComputeHash(File.ReadAllBytes(Path.Combine(Base, "updates", "update-99.0.zip")));
                // BitConverter gives upper-case hex pairs joined by dashes, such as "AB-CD", so
                // the dashes are dropped and the text lowered to match the manifest's md5.
                Assert.Equal((string)current["md5"], BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant());
            }
            finally
            {
                // The updater started above waits for this process to end; with no config it then stops.
                ResetUpdates();
            }
        }

        [Fact]
        public void UpdateCheckAsksNothingForSameVersionAndFailsWithoutServer()
        {
            ResetUpdates();
            // With the updater already in place, the same-version check needs nothing beyond the
            // manifest.
            File.Copy(Path.Combine(StubServer.Root, "stubs/FennozoUpdater/bin/Debug/net48/FennozoUpdater.exe"), Path.Combine(Base, "FennozoUpdater.exe"));
            var form = new Form1 { ForceClose = true };
            using (var server = new StubServer(Form1.Version.ToString()))
            {
                var end = DateTime.Now.AddSeconds(2);
                // The server reports the program's own version, so two seconds pass with no
                // question asked and no error status.
                Assert.Empty(Ui.Run(form.Show, () => DateTime.Now > end));
                Assert.NotEqual("Ошибка обновления", Status(form));
            }
            // Outside the using block the server is killed but the settings still name its port,
            // so the check ends in the error status and the menu strip is enabled again.
            Ui.Run(() => Updater.Check(form), () => Status(form) == "Ошибка обновления");
            Assert.True(Ui.Find<MenuStrip>(form, "menuStrip1").Enabled);

            File.Delete(Path.Combine(Base, "FennozoUpdater.exe"));
            // Clears the status, so the next wait sees a new error rather than the one left above.
            form.SetState("");
            using (var server = new StubServer())
            {
                // With no updater beside the program, its download is pointed at the JSON manifest
                // instead of the zip, and the check ends in the error status.
                Settings.Default["UpdaterFilesURL"] = server.Url + "files/win/current.json";
                Ui.Run(() => Updater.Check(form), () => Status(form) == "Ошибка обновления");
            }
            form.Close();
        }

        /// <summary>
        /// Stores the token, opens the downloader and waits until its sign-in check writes a
        /// status.
        /// </summary>
        static YandexMusicDownloaderForm Downloader(string token)
        {
            Settings.Default.YMToken = token;
            var form = new YandexMusicDownloaderForm(new Form1());
            var status = Ui.Find<TextBox>(form, "authStatusTextBox");
            Ui.Run(form.Show, () => status.Text != "");
            return form;
        }

        [Fact]
        public void YandexSignInStatusAndDialog()
        {
            using var server = new StubServer();
            Assert.Equal("Данные отсутствуют", Ui.Find<TextBox>(Downloader(""), "authStatusTextBox").Text);
            // An empty token and a token the server does not know give two different status texts.
            Assert.Equal("Данные устарели", Ui.Find<TextBox>(Downloader("unknown"), "authStatusTextBox").Text);

            var form = Downloader("");
            var status = Ui.Find<TextBox>(form, "authStatusTextBox");
            // The timer polls every 50 ms for the sign-in window that button1 opens, fills in the
            // address and submits. It disposes itself first, so it acts only once.
            void SignIn(string address) => Ui.Run(() =>
            {
                var dialog = new System.Windows.Forms.Timer { Interval = 50 };
                dialog.Tick += (_, _) =>
                {
                    if (Application.OpenForms.OfType<YandexMusicAuthForm>().FirstOrDefault() is not { } auth) return;
                    dialog.Dispose();
                    Ui.Find<TextBox>(auth, "textBox1").Text = address;
                    Ui.Click(auth, "button1");
                };
                dialog.Start();
                Ui.Click(form, "button1");
            });
            SignIn("no parameters");
            Assert.StartsWith("Произошла ошибка", status.Text);
            // The token comes from the address fragment after a "#"; it is saved to settings, and
            // the greeting appears once the profile lookup ends, hence the Pump.
            SignIn(server.Url + "verification_code#access_token=token-ivan&token_type=bearer&expires_in=31536000");
            Ui.Pump(() => status.Text.StartsWith("Добро"));
            Assert.Equal("Добро пожаловать, Иван Петров", status.Text);
            Assert.Equal("token-ivan", Settings.Default.YMToken);
        }

        [Fact]
        public void YandexDownloadsTrackAlbumAndPlaylist()
        {
            using var server = new StubServer();
            var form = Downloader("token-ivan");
            var link = Ui.Find<TextBox>(form, "textBox1");
            // The link box becomes enabled once the token has been checked.
            Ui.Pump(() => link.Enabled);
            // Each download goes into a new temporary folder, which is picked in the save dialog
            // through path. The link box clears when saving ends, and the names come back sorted.
            string[] Download(string url)
            {
                var dir = Ui.TempDir();
                link.Text = url;
                Ui.Run(() => Ui.Click(form, "button2"), () => link.Text == "", path: dir);
                return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(x => x).ToArray();
            }
            Assert.Equal(new[] { "Альфа - Первый.mp3" }, Download("https://music.yandex.ru/album/10/track/101"));
            Assert.Equal(new[] { "Альфа - Первый.mp3", "Альфа, Бета - Второй.mp3" }, Download("https://music.yandex.ru/album/10"));
            Assert.Equal(new[] { "AC_DC - Why_.mp3", "Альфа - Первый.mp3" }, Download("https://music.yandex.ru/users/ivan/playlists/3"));
        }

        [Fact]
        public void YandexLookupErrorIsShownAndClosingWhileSavingAsks()
        {
            using var server = new StubServer();
            var form = Downloader("token-ivan");
            var link = Ui.Find<TextBox>(form, "textBox1");
            Ui.Pump(() => link.Enabled);
            link.Text = "https://music.yandex.ru/users/ivan/playlists/99";
            // An unknown playlist raises exactly one error box.
            Assert.StartsWith("Произошла ошибка", Ui.Run(() => Ui.Click(form, "button2")).Single());

            // Saving ends on the window's thread, which takes no messages while the test sleeps, so it is
            // still running when the window is closed.
            var dir = Ui.TempDir();
            link.Text = "https://music.yandex.ru/album/10/track/101";
            Ui.Run(() => Ui.Click(form, "button2"), path: dir);
            Thread.Sleep(1000);
            // Closing mid-save asks first; the box's captured text is empty. Answering No keeps
            // the window open, so the save finishes and clears the link.
            Assert.Equal(new[] { "" }, Ui.Run(form.Close, answer: DialogResult.No));
            Ui.Pump(() => link.Text == "");

            // A named pipe holds the next save until it is read, after the window has closed.
            var file = Path.Combine(dir, "Альфа - Первый.mp3");
            File.Delete(file);
            // A named pipe at the file's path makes the write block until dd reads it, which needs
            // mkfifo and dd on the host.
            Process.Start("mkfifo", $"\"{file}\"").WaitForExit();
            link.Text = "https://music.yandex.ru/album/10/track/101";
            Ui.Run(() => Ui.Click(form, "button2"), path: dir);
            Thread.Sleep(500);
            // Close is answered Yes while the write is blocked. Once dd drains the pipe, a second
            // of pumping lets the window finish closing.
            Assert.Equal(new[] { "" }, Ui.Run(form.Close));
            Process.Start("dd", $"if=\"{file}\" of=/dev/null status=none").WaitForExit();
            var end = DateTime.Now.AddSeconds(1);
            Ui.Pump(() => DateTime.Now > end);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void YandexLinksParse()
        {
            Assert.Equal((YandexParser.IDType.Track, "456"), YandexParser.ParseURL("https://music.yandex.ru/album/123/track/456"));
            Assert.Equal((YandexParser.IDType.Album, "123"), YandexParser.ParseURL("https://music.yandex.ru/album/123"));
            Assert.Equal((YandexParser.IDType.Track, "456"), YandexParser.ParseURL("https://music.yandex.ru/album/123/track/456?utm_medium=copy_link"));
            Assert.Equal((YandexParser.IDType.Album, "123"), YandexParser.ParseURL("https://music.yandex.ru/album/123/"));
            // A playlist id joins the user and the playlist number with "#".
            Assert.Equal((YandexParser.IDType.Playlist, "u1#3"), YandexParser.ParseURL("https://music.yandex.ru/users/u1/playlists/3"));
            // An http address is rejected with an empty id, while an empty string is rejected with
            // a null id.
            Assert.Equal((YandexParser.IDType.Incorrect, ""), YandexParser.ParseURL("http://music.yandex.ru/album/1"));
            Assert.Equal((YandexParser.IDType.Incorrect, (string)null), YandexParser.ParseURL(""));
        }

        [Fact]
        public void DownloadReportsProgressUpToOneAndFailsOnErrorStatus()
        {
            using var server = new StubServer();
            var reported = new List<float>();
            using var client = new HttpClient();
            client.DownloadDataAsync(server.Url + "storage/101.mp3", new MemoryStream(), new SyncProgress(reported.Add)).Wait();
            Assert.Equal(1f, reported.Last());
            Assert.All(reported, v => Assert.InRange(v, 0f, 1f));
            // A missing file gives an error status and the call throws; ThrowsAny accepts the
            // AggregateException that Wait wraps it in.
            Assert.ThrowsAny<Exception>(() => client.DownloadDataAsync(server.Url + "storage/999.mp3", new MemoryStream()).Wait());
            // Get returns the given fallback, or the type's default, when the key is absent.
            Assert.Equal("x", new JObject().Get("missing", "x"));
            Assert.Null(new JObject().Get<JObject>("missing"));
        }

        /// <summary>
        /// Calls report directly on the reporting thread. Progress&lt;T&gt; would post through the
        /// captured context, so values could still be arriving after Wait returns.
        /// </summary>
        class SyncProgress : IProgress<float>
        {
            readonly Action<float> report;
            public SyncProgress(Action<float> report) => this.report = report;
            public void Report(float value) => report(value);
        }
    }
}
