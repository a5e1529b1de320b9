/*
 * These tests check that MPack keeps tracks, groups, colours, actions and delays through .mpack
 * saves, plain .zip loads, backups and .zip exports, with the expected numbering and .m3u8 text.
 * They also cover its list operations (group lookup, sort, IDs, playing flags, removal), the round
 * trip of track actions and track JSON, and the colours and formats derived from a group. The
 * first test drives Form1's file menu from opening a pack through closing the window. Tracks are
 * built by the Track helper, and PackExtensions.Tracks copies the pack's enumeration into a list
 * so sequences can be compared.
 */
using MusicBox.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xceed.Document.NET;
using Xunit;
using static MusicBox.Core.MPack;
using static MusicBox.Core.MPack.MPTrack;

namespace MusicBox.Tests
{
    public class PackTests
    {
        /// <summary>
        /// xUnit creates a new PackTests for every test, so this field is set once per test.
        /// </summary>
        readonly string dir = Ui.TempDir();

        /// <summary>
        /// The action defaults to Stop and the length to one second; the file goes under dir as
        /// &lt;name&gt;.wav.
        /// </summary>
        MPTrack Track(string name, TrackGroup group, TrackActions action = TrackActions.Stop, int seconds = 1)
            => new() { Name = name, FileName = Ui.Wav(Path.Combine(dir, name + ".wav"), seconds), Group = group, Action = action };

        [Fact]
        public void MainWindowOpensPackInGroupColoursSavesExportsAndBacksUpOnClose()
        {
            var red = new TrackGroup { Name = "Бой", Color = Color.LightPink };
            var pack = new MPack();
            pack.Groups.Add(red);
            pack.Add(Track("a", red, TrackActions.Loop));
            pack.Add(Track("b", new TrackGroup()));
            pack.SaveAsMPack(Path.Combine(dir, "in.mpack"));
            // Taken before the window opens; the last assertion reads backup.mpack from this
            // folder after closing.
            var backup = Ui.Fresh(".backups");

            using var server = new StubServer();
            var form = new Form1();
            var list = Ui.Find<ListView>(form, "listView1");
            // Menu items are used by index (0 open, 1 save, 2 export) in the Designer's order, so
            // reordering that menu breaks these calls.
            var menu = Ui.Find<MenuStrip>(form, "menuStrip1").Items.Find("fileToolStripMenuItem", false)[0] as ToolStripMenuItem;
            // ForceClose lets form.Close below skip the confirmation and go straight to the
            // backup.
            Ui.Run(() => { form.ForceClose = true; form.Show(); });
            Ui.Run(menu.DropDownItems[0].PerformClick, () => list.Items.Count == 2, path: Path.Combine(dir, "in.mpack"));
            Assert.Equal(new[] { "a", "Бой", "Повторять" }, list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text));
            Assert.Equal(Color.LightPink.ToArgb(), list.Items[0].BackColor.ToArgb());
            // LightPink counts as a light colour, so the row text is black.
            Assert.Equal(Color.Black, list.Items[0].ForeColor);

            Ui.Run(menu.DropDownItems[1].PerformClick, () => File.Exists(Path.Combine(dir, "out.mpack")), path: Path.Combine(dir, "out.mpack"));
            // out.m3u8 appears only if the playlist question got Yes, since Form1 passes true to
            // SaveAsZip only then.
            Ui.Run(menu.DropDownItems[2].PerformClick, () => File.Exists(Path.Combine(dir, "out.zip")), path: Path.Combine(dir, "out.zip"));
            using (var zip = ZipFile.OpenRead(Path.Combine(dir, "out.zip")))
                Assert.Contains("out.m3u8", zip.Entries.Select(e => e.Name));
            // Opening a .wav as a pack is expected to fail, which empties the list.
            Ui.Run(menu.DropDownItems[0].PerformClick, () => list.Items.Count == 0, DialogResult.OK, Path.Combine(dir, "a.wav"));
            // Items[0] is toolStripStatusLabel1.
            Assert.Equal("Ошибка загрузки пака", Ui.Find<StatusStrip>(form, "statusStrip1").Items[0].Text);
            form.Close();
            // The failed load must still leave the two earlier tracks in the pack, because closing
            // backs up two.
            Assert.Equal(2, new MPack(Path.Combine(backup, "backup.mpack")).Count);
        }

        [Fact]
        public void MPackKeepsGroupsColoursActionsAndDelays()
        {
            var red = new TrackGroup { Name = "Бой", Color = Color.Red };
            var blue = new TrackGroup { Name = "Мир", Color = Color.FromArgb(0, 64, 200) };
            var pack = new MPack();
            pack.Groups.AddRange(new[] { red, blue });
            pack.Add(Track("a", red, TrackActions.Loop));
            pack.Add(Track("b", red, TrackActions.NextDelay));
            // Delay is set only on the NextDelay track, at index 1.
            pack[1].Delay = 7;
            pack.Add(Track("c", blue, TrackActions.Random));

            pack.SaveAsMPack(Path.Combine(dir, "p.mpack"));
            var loaded = new MPack(Path.Combine(dir, "p.mpack"));

            Assert.False(loaded.ErrorOnLoad);
            // A pack written by SaveAsMPack reads back as version 2.1, while a backup reads back
            // as 1.0.
            Assert.Equal(new Version(2, 1), loaded.Version);
            Assert.Equal(new[] { "Бой", "Мир" }, loaded.GetGroups().Select(g => g.Name));
            Assert.Equal(new[] { "a", "b", "c" }, loaded.Tracks().Select(t => t.Name));
            Assert.Equal("Loop NextDelay Random", string.Join(" ", loaded.Tracks().Select(t => t.Action)));
            Assert.Equal(7, loaded[1].Delay);
            Assert.Equal(blue.Color.ToArgb(), loaded[2].Group.Color.ToArgb());
            // The loaded track must point at an audio file that exists on disk.
            Assert.True(File.Exists(loaded[2].FileName));
        }

        [Fact]
        public void PlainZipBackupAndWrongTypeLoad()
        {
            // A zip holding only x.wav, with no pack data, must load as one track named after the
            // file.
            ZipFile.CreateFromDirectory(Path.GetDirectoryName(Ui.Wav(Path.Combine(Ui.TempDir(), "x.wav"), 1)), Path.Combine(dir, "plain.zip"));
            // Kept outside any zip so that it can be opened later as the wrong file type.
            Ui.Wav(Path.Combine(dir, "y.wav"), 1);
            var pack = new MPack(Path.Combine(dir, "plain.zip"));
            Assert.Equal("x.wav", pack[0].Name);
            Assert.Equal(1, pack.Count);

            pack.Add(Track("z", new TrackGroup { Name = "G", Color = Color.Navy }));
            pack.SaveAsBackup();
            var backup = new MPack(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".backups", "backup.mpack"));
            Assert.Equal(new Version(1, 0), backup.Version);
            Assert.Equal(new[] { "x.wav", "z" }, backup.Tracks().Select(t => t.Name));
            Assert.Equal("G", backup[1].Group.Name);

            // Loading a .wav must set ErrorOnLoad and give exactly one text, the read-error
            // message.
            var texts = Ui.Run(() => backup.Init(Path.Combine(dir, "y.wav")), answer: DialogResult.OK);
            Assert.True(backup.ErrorOnLoad);
            Assert.Equal(new[] { "Ошибка чтения файла. Загрузка прервана" }, texts);
        }

        [Fact]
        public void SaveAndBackupKeepEqualNamesFromOtherFiles()
        {
            var pack = new MPack();
            pack.Add(Track("a", new TrackGroup()));
            // A second track named "a" but backed by a different 2-second file; the next line adds
            // the first track object again.
            pack.Add(new MPTrack { Name = "a", FileName = Ui.Wav(Path.Combine(Ui.TempDir(), "a.wav"), 2) });
            pack.Add(pack[0]);
            pack.SaveAsMPack(Path.Combine(dir, "same.mpack"));
            pack.SaveAsBackup();
            foreach (var file in new[] { Path.Combine(dir, "same.mpack"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".backups", "backup.mpack") })
            {
                MPack loaded = null;
                // No text is expected while loading, unlike the wrong-type case in
                // PlainZipBackupAndWrongTypeLoad.
                Assert.Empty(Ui.Run(() => loaded = new MPack(file)));
                // Durations 1, 2, 1 show that the equal names kept their separate files in both
                // the .mpack and the backup.
                Assert.Equal(new[] { 1, 2, 1 }, loaded.Tracks().Select(t => (int)t.Duration.TotalSeconds));
            }
        }

        [Fact]
        public void ZipExportNumbersTracksByGroupAndWritesM3u8()
        {
            var group = new TrackGroup { Name = "A" };
            var pack = new MPack();
            // Ungrouped tracks each take their own number and grouped ones share one: x is [1], a1
            // and a2 are [2_1] and [2_2], and y is [3].
            pack.Add(Track("x", new TrackGroup(), seconds: 2));
            pack.Add(Track("a1", group));
            pack.Add(Track("a2", group));
            pack.Add(Track("y", new TrackGroup()));

            pack.SaveAsZip(Path.Combine(dir, "list.zip"), true);

            using var zip = ZipFile.OpenRead(Path.Combine(dir, "list.zip"));
            Assert.Equal(new[] { "[1]__x.wav", "[2_1]__a1.wav", "[2_2]__a2.wav", "[3]__y.wav", "list.m3u8" }, zip.Entries.Select(e => e.Name));
            using var reader = new StreamReader(zip.GetEntry("list.m3u8").Open());
            var m3u = reader.ReadToEnd();
            // Each entry line reads "#EXTINF:<seconds>, <name> - <group>", and an unnamed group is
            // written as "(default)".
            Assert.StartsWith("#EXTM3U\n#EXTINF:2, x - (default)", m3u);
            Assert.Contains("#EXTINF:1, a2 - A\n\r[2_2]__a2.wav", m3u);
        }

        [Fact]
        public void ListRulesGroupsSortAndLookups()
        {
            var pack = new MPack();
            pack.Add(Track("one", new TrackGroup { Name = "Rock" }));
            pack.Add(Track("two", new TrackGroup { Name = " rock " }));
            pack.Add(Track("three", new TrackGroup { Name = "Jazz" }));
            // IDs 2, 2 and 0 check that Sort orders by ID, keeps the order of equal IDs, and then
            // renumbers tracks 0, 1, 2.
            pack[0].ID = 2; pack[1].ID = 2; pack[2].ID = 0;

            // Names are kept as written, so "Rock" and " rock " stay separate, and "(default)"
            // comes first; GetByGroup on the next line matches both regardless of case and spaces.
            Assert.Equal(new[] { "(default)", "Rock", " rock ", "Jazz" }, pack.GetGroups().Select(g => g.Name));
            Assert.Equal(2, pack.GetByGroup(new TrackGroup { Name = "ROCK" }).Count);
            pack.Sort();
            Assert.Equal(new[] { "three", "one", "two" }, pack.Tracks().Select(t => t.Name));
            Assert.Equal(new[] { 0, 1, 2 }, pack.Tracks().Select(t => t.ID));
            // Name lookup ignores case and surrounding spaces, so " TWO" finds index 2.
            Assert.Equal(2, pack.GetIdByName(" TWO"));
            Assert.Equal(1, pack.GetIdByTrack(pack[1]));

            // With nothing playing there is no track; after ClearPlaying the ID lookup gives -1.
            Assert.Null(pack.GetPlayingTrack());
            pack[2].IsPlaying = true;
            Assert.Equal(2, pack.GetPlayerTrackId());
            pack.ClearPlaying();
            Assert.Equal(-1, pack.GetPlayerTrackId());

            // Indexes refer to the order before removal: dropping 0 and 2 from [three, one, two]
            // leaves "one".
            pack.Remove(new System.Collections.Generic.List<int> { 0, 2 });
            Assert.Equal("one", pack[0].Name);
        }

        [Fact]
        public void TrackActionsJsonDurationAndGroupFormats()
        {
            // Every enum value must survive the round trip to an ID and back.
            foreach (TrackActions action in Enum.GetValues(typeof(TrackActions)))
                Assert.Equal(action, GetActionByID(GetActionID(action)));
            Assert.Equal("Случайный трек", LocalizedActions()[GetActionID(TrackActions.Random)]);

            var track = Track("t", new TrackGroup { Name = "G", Color = Color.FromArgb(10, 20, 30) }, TrackActions.NextDelay, 3);
            track.Delay = 4;
            // A track rebuilt from its own JSON text must print the same JSON.
            var copy = new MPTrack(JObject.Parse(track.ToString()));
            Assert.Equal(track.ToString(), copy.ToString());
            Assert.Equal(TimeSpan.FromSeconds(3), copy.Duration);
            // An exclusive open succeeds only if nothing still holds the copy's audio file open.
            using (File.Open(copy.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            // (10, 20, 30) is written as "#0A141E" under group_color.
            Assert.Equal("#0A141E", copy.Group.ToJson()["group_color"]);

            var dark = copy.Group.GetFormat();
            // A dark colour gives WhiteSmoke text and no highlight; LightYellow gives black text,
            // a dark-gray highlight and bold.
            Assert.Equal(Color.WhiteSmoke, copy.Group.GetForeColor());
            Assert.Null(dark.Highlight);
            var light = new TrackGroup { Color = Color.LightYellow };
            Assert.Equal(Color.Black, light.GetForeColor());
            Assert.Equal(Highlight.darkGray, light.GetFormat().Highlight);
            Assert.Equal(true, light.GetFormat().Bold);
        }
    }

    static class PackExtensions
    {
        /// <summary>
        /// Indexes and Select need a list, while MPack is only enumerated here.
        /// </summary>
        public static System.Collections.Generic.List<MPTrack> Tracks(this MPack pack)
        {
            var list = new System.Collections.Generic.List<MPTrack>();
            foreach (var track in pack) list.Add(track);
            return list;
        }
    }
}
