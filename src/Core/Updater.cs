/*
 * Checks for and installs program updates through an external updater program. Check first makes
 * sure an updater executable exists in the application directory, and when none does it downloads
 * and unpacks one and writes UpdateConfig.json. It then reads a JSON descriptor from UpdateURL
 * holding the package link, md5 and version. If that version is newer and the user agrees, the
 * package is downloaded into the updates folder with progress sent through onProgressChanged, the
 * updater is started with this process id and the md5, and the form is closed; any failure resets
 * progress to 0 and re-enables the form.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MusicBox.Core
{
    public static class Updater
    {
        public static string UpdaterFilesURL => Properties.Settings.Default.UpdaterFilesURL;
        public static string UpdateURL => Properties.Settings.Default.UpdateURL;
        public delegate void progress(float progress);
        public static event progress onProgressChanged;


        /// <summary>
        /// The method is async void, so the caller cannot await it or observe failures; every error
        /// is handled in the catch below.
        /// </summary>
        public static async void Check(Form1 parent)
        {
            // check and download updater
            var pPath = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                // The updater is looked up by executable name prefix in the application directory
                // and fetched only when none is found.
                if (new DirectoryInfo(pPath).GetFiles("*.exe").FirstOrDefault(x => x.Name.StartsWith("FennozoUpdater")) == null)
                {
                    Directory.CreateDirectory(Path.Combine(pPath, "updates"));
                    var fileUpdater = Path.Combine(pPath, "updates", "updater.zip");
                    // If the updater cannot be downloaded, the check ends quietly without showing
                    // the error state.
                    if (!await DownloadFile(UpdaterFilesURL, fileUpdater))
                        return;
                    // Unpacks next to the program; files already present there are kept.
                    UnzipFile(fileUpdater, pPath);
                    using StreamWriter s = new StreamWriter(Path.Combine(pPath, "UpdateConfig.json"));

                    // zip_path points at the updates folder where the package is saved further
                    // down.
                    JObject update = new()
                    {
                        { "program", "MusicBox" },
                        { "zip_path", "./updates" },
                        { "use_md5", true},
                        { "auto_restart", true},
                    };

                    s.Write(update.ToShortString());
                }

                string link = "";
                string md5 = "";

                var next = Form1.Version;
                using (var client = new HttpClient())
                {
                    var json = JObject.Parse(await client.GetAsync(UpdateURL).Result.Content.ReadAsStringAsync());

                    link = json.Get<string>("file");
                    md5 = json.Get<string>("md5");
                    next = new Version(json.Get<string>("version"));
                }

                // Updates only when a link is given and the version is strictly newer than the
                // running one.
                if (!string.IsNullOrEmpty(link) && next > Form1.Version)
                {
                    if (MessageBox.Show("Найдена новая версия. Скачать и обновить?", parent.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    {
                        // Takes the text after the last '/' as the local file name, e.g.
                        // "a/b/pack.zip" gives "pack.zip".
                        var fileName = link.Substring(link.LastIndexOf('/') + 1);
                        var updatesDir = Path.Combine(pPath, "updates");
                        var updateFile = Path.Combine(updatesDir, fileName);
                        // Refuses a name that resolves outside the updates folder; the throw leads
                        // to the error state in the catch.
                        if (!IsInsideDirectory(updatesDir, updateFile))
                            throw new Exception();
                        parent.SetState("Загрузка обновления...");
                        parent.Invoke(() => parent.SetFormEnabled(false));
                        // Progress is reported only for this download, not for the updater fetch.
                        if (await DownloadFile(link, updateFile, true))
                        {
                            onProgressChanged?.Invoke(0);
                            // The arguments pass the current process id and the expected md5 to
                            // the updater.
                            Process.Start(Path.Combine(pPath, "FennozoUpdater.exe"), $"-pid={Process.GetCurrentProcess().Id} -md5={md5}");
                            parent.Invoke(() =>
                            {
                                parent.ForceClose = true;
                                parent.Close();
                            });
                        }
                        else throw new Exception();
                    }
                }
            }
            catch
            {
                onProgressChanged?.Invoke(0);
                parent.Invoke(() =>
                {
                    parent.SetState("Ошибка обновления");
                    parent.SetFormEnabled(true);
                });
            }
        }

        /// <summary>
        /// Skips entries whose name matches a file already at the top level of path, and entries
        /// that would land outside path.
        /// </summary>
        private static void UnzipFile(string file, string path)
        {
            using (FileStream zipFile = new(file, FileMode.Open))
            {
                using (ZipArchive archive = new(zipFile))
                {
                    FileInfo[] files = new DirectoryInfo(path).GetFiles();
                    foreach (var entry in archive.Entries)
                    {
                        bool exists = false;
                        foreach (var f in files)
                            if (entry.Name == f.Name) exists = true;

                        var destination = Path.Combine(path, entry.FullName);
                        if (!exists && IsInsideDirectory(path, destination))
                            entry.ExtractToFile(destination);
                    }
                }
            }
        }

        private static bool IsInsideDirectory(string baseDir, string target)
        {
            var root = Path.GetFullPath(baseDir);
            // The trailing separator keeps a sibling such as "updates2" from matching "updates";
            // the comparison ignores case.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(target).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false on any exception instead of throwing; FileMode.Create truncates an
        /// existing file first. Progress values reach onProgressChanged only when report is set.
        /// </summary>
        private async static Task<bool> DownloadFile(string url, string file, bool report = false)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    Progress<float> progress = new Progress<float>();
                    progress.ProgressChanged += (_, v) =>
                    {
                        if (report) onProgressChanged?.Invoke(v);
                    };
                    using (var fileStream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
                        await client.DownloadDataAsync(url, fileStream, progress, new CancellationToken());
                }
                return true;
            }
            catch { return false; }
        }
    }
}
