// Stand-in for the updater program that MusicBox's Updater downloads and starts as
// "FennozoUpdater.exe -pid=<MusicBox's process> -md5=<the update archive's md5>". It waits for that
// process to end, reads UpdateConfig.json beside itself, takes the newest archive in zip_path (with
// use_md5, the one whose md5 matches), unpacks it over its own folder and, with auto_restart,
// starts the program again.
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

static class Program
{
    static int Main(string[] args)
    {
        string Arg(string name) => args.FirstOrDefault(a => a.StartsWith($"-{name}="))?.Substring(name.Length + 2);
        int pid = int.Parse(Arg("pid"));
        while (Process.GetProcesses().Any(p => p.Id == pid)) // Mono cannot wait for a process that is not its child
            Thread.Sleep(200);
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string configFile = Path.Combine(dir, "UpdateConfig.json");
        if (!File.Exists(configFile))
        {
            Console.Error.WriteLine("FennozoUpdater: no UpdateConfig.json");
            return 1;
        }
        var config = JObject.Parse(File.ReadAllText(configFile));
        string Md5(string file)
        {
            using var md5 = MD5.Create();
            using var stream = File.OpenRead(file);
            return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }
        var archive = new DirectoryInfo(Path.Combine(dir, (string)config["zip_path"])).GetFiles("*.zip")
            .OrderByDescending(f => f.LastWriteTimeUtc)
            .FirstOrDefault(f => !(bool)config["use_md5"] || Md5(f.FullName) == Arg("md5")?.ToLowerInvariant());
        if (archive == null)
        {
            Console.Error.WriteLine("FennozoUpdater: no update archive matches");
            return 1;
        }
        using (var zip = ZipFile.OpenRead(archive.FullName))
            foreach (var entry in zip.Entries.Where(e => e.Name != ""))
            {
                string target = Path.Combine(dir, entry.FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
            }
        Console.WriteLine($"FennozoUpdater: {archive.Name} unpacked into {dir}");
        if ((bool)config["auto_restart"])
            Process.Start(Path.Combine(dir, (string)config["program"] + ".exe"));
        return 0;
    }
}
