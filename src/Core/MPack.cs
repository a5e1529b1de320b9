/*
 * Holds a playlist of tracks in memory and moves it to and from zip archives. Init extracts a
 * .mpack or .zip file into a temp folder under the application directory. It rebuilds the track
 * list and groups from info.json, or from the bare file list for .zip, and points each track's
 * FileName at its extracted copy. SaveAsMPack and SaveAsBackup pack the current track files plus
 * an info.json through WriteTracks, while SaveAsZip writes numbered files and an optional M3U8
 * playlist. Init, SaveAsMPack and SaveAsZip raise OnLoadDone or OnSaveDone from finally blocks, so
 * the events fire whether or not the operation failed.
 */
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xceed.Document.NET;
using static MusicBox.Core.MPack.MPTrack;
using static System.Environment;

namespace MusicBox.Core
{
    /// <summary>
    /// Плейлист музыки
    /// </summary>
    public class MPack
    {
        /// <summary>
        /// Событие конца загрузки пака
        /// </summary>
        public event eLoadDone OnLoadDone;
        /// <summary>
        /// Событие конца сохранения пака
        /// </summary>
        public event eSaveDone OnSaveDone;

        public delegate void eLoadDone();
        public delegate void eSaveDone();
        /// <summary>
        /// Произошла ли ошибка во время чтения пака
        /// </summary>
        public bool ErrorOnLoad { get; private set; } = false;

        /// <summary>
        /// When Groups is empty, derives the groups from the tracks instead. The list starts with a
        /// fresh default group, and each track adds its group the first time its name is seen,
        /// compared case-insensitively, so tracks grouped as "Rock", "rock" and "(default)" yield
        /// [(default), Rock]. The derived list is returned but not stored in Groups; when Groups is
        /// not empty it is returned as is.
        /// </summary>
        public List<MPTrack.TrackGroup> GetGroups()
        {
            if (Groups.Count == 0)
            {
                List<MPTrack.TrackGroup> groups = new() { new() };

                foreach (MPTrack track in tracks)
                {
                    int index = -1;
                    for (int i = 0; i < groups.Count; i++)
                        if (track.Group.Name.ToLower().Equals(groups[i].Name.ToLower()))
                        {
                            index = i;
                            break;
                        }
                    if (index == -1)
                        groups.Add(track.Group);
                }
                return groups;
            }
            else return Groups;
        }
        /// <summary>
        /// Группы треков
        /// </summary>
        public List<MPTrack.TrackGroup> Groups { get; set; } = new();
        /// <summary>
        /// Список треков
        /// </summary>
        private List<MPTrack> tracks = new();
        /// <summary>
        /// Размер пака
        /// </summary>
        public int Count
        {
            get
            {
                return tracks.Count;
            }
        }
        /// <summary>
        /// Путь к временной папке
        /// </summary>
        private string TempDir = "";
        /// <summary>
        /// Версия .mpack файла
        /// </summary>
        public Version Version { get; private set; } = Version.Parse("2.1");
        /// <summary>
        /// Умолчательный конструктор для альбома.
        /// Все данные будут пустыми
        /// </summary>
        public MPack() { }
        /// <summary>
        /// Создать альбом из файла
        /// </summary>
        /// <param name="file">.mpack файл</param>
        public MPack(string file)
        {
            // Init runs inside the constructor, so OnLoadDone fires before any caller can
            // subscribe; after construction only ErrorOnLoad tells whether the load failed, and
            // the empty constructor followed by Init lets handlers be attached first.
            Init(file);
        }
        /// <summary>
        /// Создать альбом из файла
        /// </summary>
        /// <param name="file">.mpack файл</param>
        public MPack(FileInfo file)
        {
            // Same as the string constructor: OnLoadDone is raised before construction returns.
            Init(file);
        }
        #region List section

        /// <summary>
        /// A public GetEnumerator lets foreach walk the tracks directly even though the class
        /// implements no collection interface.
        /// </summary>
        public IEnumerator<MPTrack> GetEnumerator()
        {
            return tracks.GetEnumerator();
        }



        public void Add(MPTrack track) => tracks.Add(track);

        /// <summary>
        /// Indexes by position in the list, not by the ID property.
        /// </summary>
        public MPTrack this[int i]
        {
            get => tracks[i];
            set => tracks[i] = value;
        }

        /// <summary>
        /// Removes the first occurrence by reference, since MPTrack does not override Equals.
        /// </summary>
        public void Remove(MPTrack item) => tracks.Remove(item);

        public void Remove(int i) => tracks.RemoveAt(i);

        /// <summary>
        /// Removes from the highest index down so earlier removals do not shift positions still
        /// pending; for [1, 3] track 3 goes first, then track 1. Indices are expected to be
        /// distinct and in range.
        /// </summary>
        public void Remove(List<int> indeces) => indeces
                                                    .OrderByDescending(i => i)
                                                    .ToList()
                                                    .ForEach(i => tracks.RemoveAt(i));
        #endregion
        /// <summary>
        /// Имя файла трека в архиве; трек с другим исходным файлом под тем же именем получает номер
        /// </summary>
        private static string GetEntryName(MPTrack track, Dictionary<string, string> existsTracks)
        {
            string extension = new FileInfo(track.FileName).Extension;
            string name = track.Name + extension;
            // Example: two tracks named Intro from different folders become "Intro.mp3" and "Intro
            // (1).mp3", while a second track pointing at the same source file gets back the
            // existing name.
            for (int i = 1; existsTracks.TryGetValue(name, out string source) && source != track.FileName; i++)
                name = $"{track.Name} ({i}){extension}";
            return name;
        }
        /// <summary>
        /// Записывает файлы треков в архив, каждый исходный файл один раз, и возвращает треки для info.json
        /// </summary>
        private JArray WriteTracks(ZipArchive archive)
        {
            JArray tracksArray = new();
            Dictionary<string, string> existsTracks = new(); // имя в архиве -> исходный файл
            foreach (MPTrack track in tracks)
            {
                string name = GetEntryName(track, existsTracks);
                // A name already in the dictionary means this source file was written before, so
                // the track only references that entry.
                if (!existsTracks.ContainsKey(name))
                {
                    ZipArchiveEntry writerFile = archive.CreateEntry(name);
                    // The whole source file is read into memory before it is written to the entry.
                    byte[] data = File.ReadAllBytes(track.FileName);
                    using (BinaryWriter writer = new BinaryWriter(writerFile.Open()))
                    {
                        writer.Write(data);
                    }
                    existsTracks.Add(name, track.FileName);
                }
                // The clone carries the entry name so the live track keeps its real path on disk;
                // the clone shares the same TrackGroup object.
                MPTrack cloneTrack = new(track);
                cloneTrack.FileName = name;
                tracksArray.Add(cloneTrack.ToJObject());
            }
            return tracksArray;
        }
        /// <summary>
        /// Сохраняет пак в zip формат
        /// </summary>
        /// <param name="filename">файл, куда сохранить данные (.mpack|.zip)</param>

        public void SaveAsMPack(string filename)
        {
            // Writes the track entries first, then info.json holding the format version, the
            // Groups list and the per-track JSON. Any exception is logged and shown in a message
            // box instead of propagating.
            try
            {
                using (FileStream zipFile = new(filename, FileMode.Create))
                {
                    using (ZipArchive archive = new(zipFile, ZipArchiveMode.Create))
                    {
                        JArray tracksArray = WriteTracks(archive);
                        ZipArchiveEntry infoFile = archive.CreateEntry("info.json");
                        JArray groupsArray = new();
                        foreach (var group in Groups)
                        {
                            groupsArray.Add(group.ToJson());
                        }
                        // The version comes from a freshly built MPack, so it is 2.1 here whatever
                        // version Init read earlier.
                        JObject info = new()
                        {
                            { "version", new MPack().Version.ToString() },
                            { "groups", groupsArray },
                            { "tracks",  tracksArray }
                        };

                        using StreamWriter infoWriter = new(infoFile.Open());
                        // The StreamWriter using declaration is disposed at the end of the archive
                        // block, before the archive itself, so the JSON is flushed into the entry
                        // before the zip is finalized.
                        infoWriter.Write(info.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Form1.Logger.Error(ex);
                MessageBox.Show("Произошла ошибка при сохранении:\n" + ex.Message + "\n" + ex.StackTrace, "Music box", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                OnSaveDone?.Invoke();
            }
        }
        /// <summary>
        /// Сохраняет плейлист в формат zip c названиями файлов.
        /// Групируется по группам
        /// </summary>
        /// <param name="filename">файл, куда сохранить данные (.zip)</param>
        /// <param name="generateM3U">Сгенерировать m3u плейяиста?</param>

        public void SaveAsZip(string filename, bool generateM3U = false)
        {
            // Entries are named "[id]__Name.ext", where the id follows runs of consecutive tracks
            // sharing a group in list order, not the Groups list; each default-group track gets a
            // group number of its own.
            try
            {
                List<string> names = new(); // для плейлиста
                using (FileStream zipFile = new(filename, FileMode.Create))
                {
                    using (ZipArchive archive = new(zipFile, ZipArchiveMode.Create))
                    {
                        int groupID = 1;
                        int trackID = 1;
                        string idFormat = "D";
                        // Pads group numbers to the digit count of the track total: 120 tracks
                        // give "D3", so group 7 prints as "007".
                        idFormat += tracks.Count.ToString().Length.ToString();
                        for (int i = 0; i < tracks.Count; i++)
                        {
                            MPTrack track = tracks[i];
                            var realID = groupID.ToString(idFormat);
                            // Trace for tracks A (default), B and C (Rock), D (Pop) with format
                            // D1: A is "[1]" and advances to group 2; B is "[2_1]"; C is "[2_2]"
                            // and, as D's group differs, advances to 3; D is "[3_1]".
                            if (track.Group.Name == DefaultGroup)
                            {
                                groupID++;
                                trackID = 1;
                            }
                            else
                            {
                                realID = $"{groupID.ToString(idFormat)}_{trackID++}";
                                // Names are compared exactly and only with the next track, so a
                                // group split into non-adjacent runs gets a new number for each
                                // run.
                                if ((i + 1) < tracks.Count && tracks[i + 1].Group.Name != track.Group.Name)
                                {
                                    groupID++;
                                    trackID = 1;
                                }
                            }
                            string name = $"[{realID}]__{track.Name}{new FileInfo(track.FileName).Extension}";

                            ZipArchiveEntry writerFile = archive.CreateEntry(name);
                            // names keeps the entry names in track order so the playlist loop can
                            // pair names[i] with tracks[i].
                            names.Add(name);
                            byte[] data = File.ReadAllBytes(track.FileName);
                            using (BinaryWriter writer = new BinaryWriter(writerFile.Open()))
                            {
                                writer.Write(data);
                            }
                        }
                        if (generateM3U)
                        {
                            string m3u = "#EXTM3U\n";
                            for (int i = 0; i < tracks.Count; i++)
                            {
                                var track = tracks[i];
                                // Each track file is opened again only to read its length,
                                // truncated to whole seconds in the EXTINF line.
                                using (AudioFileReader reader = new(track.FileName))
                                {
                                    m3u += $"#EXTINF:{(int)reader.TotalTime.TotalSeconds}, {track.Name} - {track.Group.Name}\n\r{names[i]}\n\r";
                                }
                            }
                            // The playlist is named after the archive file without its extension,
                            // e.g. "party.zip" gives "party.m3u8".
                            string m3uName = new FileInfo(filename).Name.Replace(new FileInfo(filename).Extension, "");
                            ZipArchiveEntry writerFile = archive.CreateEntry(m3uName + ".m3u8");
                            // Encoded as UTF-8 to match the .m3u8 extension.
                            var data = Encoding.UTF8.GetBytes(m3u);
                            using BinaryWriter writer = new BinaryWriter(writerFile.Open());
                            writer.Write(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Form1.Logger.Error(ex);
                MessageBox.Show("Произошла ошибка при сохранении:\n" + ex.Message + "\n" + ex.StackTrace, "Music box", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                OnSaveDone?.Invoke();
            }
        }

        /// <summary>
        /// Проинициализировать альбом с файла
        /// </summary>
        /// <param name="file">.mpack файл</param>
        public void Init(string file)
        {
            Init(new FileInfo(file));
        }
        /// <summary>
        /// Проинициализировать альбом с файла
        /// </summary>
        /// <param name="file">.mpack файл</param>

        public void Init(FileInfo file)
        {
            // ErrorOnLoad is reset here and set only in the catch, so after Init returns it tells
            // whether this load failed.
            ErrorOnLoad = false;
            try
            {
                // The extension check is case-insensitive; any other type goes through the same
                // catch path as a broken archive.
                if (file.Extension.ToLower() != ".mpack" && file.Extension.ToLower() != ".zip")
                {
                    throw new Exception("Incorrect file type! " + file.FullName);
                }

                // The folder path depends only on the base directory, so every MPack in the
                // process shares it, and deleting it removes the extracted files of any pack
                // loaded earlier.
                TempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
                if (Directory.Exists(TempDir))
                    Directory.Delete(TempDir, true);
                Directory.CreateDirectory(TempDir);

                // Extracts into the freshly emptied folder; the previous tracks and groups are
                // cleared only after this succeeds.
                ZipFile.ExtractToDirectory(file.FullName, TempDir);

                tracks.Clear();
                Groups.Clear();


                if (file.Extension.ToLower() == ".mpack") //Если файл имеет метаданные
                {
                    JArray? array = null;
                    using (StreamReader reader = new(Path.Combine(TempDir, "info.json")))
                    {
                        var st = reader.ReadToEnd();
                        JToken obj;
                        // A leading "{" selects object parsing and any other text is parsed as an
                        // array; backups from SaveAsBackup are a bare array.
                        if (st.StartsWith("{"))
                            obj = JObject.Parse(st);
                        else
                            obj = JArray.Parse(st);

                        // An array, or an object without "tracks", is treated as format 1.0; for
                        // such an object the cast leaves array null and the load stops with the
                        // missing-tracks exception.
                        if (obj is JArray || !((JObject)obj).ContainsKey("tracks"))
                        {
                            Version = Version.Parse("1.0");
                            array = obj as JArray;
                        }
                        else
                        {
                            JObject info = (JObject)obj;
                            array = info.Get<JArray>("tracks");
                            Version = Version.Parse(info.Get<string>("version", "1.0"));
                            if (info.ContainsKey("groups"))
                                foreach (var group in info.Get<JArray>("groups"))
                                {
                                    TrackGroup sGroup = new((JObject)group);
                                    // A stored default group is replaced with a new TrackGroup, so
                                    // its saved color gives way to white.
                                    if (sGroup.Name == DefaultGroup)
                                        sGroup = new TrackGroup();
                                    Groups.Add(sGroup);
                                }
                        }
                    }
                    if (array is null)
                        throw new Exception("Pack does not contains tracks!");
                    foreach (var track in array)
                    {
                        tracks.Add(new MPTrack((JObject)track));
                    }
                    // GetFiles is not recursive, so only files at the archive root can match a
                    // track.
                    var tracksFiles = Directory.GetFiles(TempDir);
                    for (int i = 0; i < tracks.Count; i++)
                    {
                        var track = tracks[i];
                        bool found = false;
                        for (int j = 0; j < tracksFiles.Length; j++)
                        {
                            var fi = new FileInfo(tracksFiles[j]);
                            // Matching is by exact, case-sensitive file name; a matched track gets
                            // its full path inside the temp folder.
                            if (fi.Name == track.FileName)
                            {
                                track.FileName = fi.FullName;
                                found = true;
                                break;
                            }
                        }
                        // Tracks whose file is not in the archive are dropped, and i steps back so
                        // the element that moved into this index is checked next.
                        if (!found) tracks.RemoveAt(i--);
                    }
                }
                else
                {
                    // For .zip, every root file becomes a track named after the file including its
                    // extension, with ID equal to its position in GetFiles order and the group and
                    // action from the MPTrack defaults.
                    string[] files = Directory.GetFiles(TempDir);
                    for (int i = 0; i < files.Length; i++)
                    {
                        FileInfo fInfo = new(files[i]);
                        MPTrack track = new()
                        {
                            Name = fInfo.Name,
                            FileName = fInfo.FullName,
                            ID = i
                        };
                        tracks.Add(track);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings and shown to the user; the exception is not
                // rethrown.
                ErrorOnLoad = true;
                Form1.Logger.Warninig(ex);
                MessageBox.Show("Ошибка чтения файла. Загрузка прервана", $"MusicBox [{Form1.Version}]", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                OnLoadDone?.Invoke();
            }
        }

        /// <summary>
        /// Сохраненить резервную копию текущего плейлиста
        /// </summary>
        public void SaveAsBackup()
        {
            // Backs up to one fixed file under .backups in the application directory, overwriting
            // it each time. Its info.json is only the tracks array, with no version or groups,
            // which Init reads back as format 1.0. Failures are only logged, and OnSaveDone is not
            // raised.
            string pPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".backups");
            Directory.CreateDirectory(pPath);

            string file = Path.Combine(pPath, "backup.mpack");

            Form1.Logger.Info("Начато резервное сохранение пака");
            try
            {
                using (FileStream zipFile = new(file, FileMode.Create))
                {
                    using (ZipArchive archive = new(zipFile, ZipArchiveMode.Create))
                    {
                        JArray tracksArray = WriteTracks(archive);
                        ZipArchiveEntry infoFile = archive.CreateEntry("info.json");
                        using StreamWriter infoWriter = new StreamWriter(infoFile.Open());
                        infoWriter.Write(tracksArray.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Form1.Logger.Error(ex);
            }
        }
        /// <summary>
        /// Отсортировать список по ID
        /// </summary>
        public void Sort()
        {
            // OrderBy is stable, so tracks with equal IDs keep their relative order; the field
            // then refers to a new list.
            tracks = tracks.OrderBy(x => x.ID).ToList();
            bool need = false; // нужна ли нормализация (если у 2 и более элементов ID одинаков
            // Example: IDs [5, 2, 2] sort to [2, 2, 5]; position 0 holds 2, so all IDs are
            // renumbered to 0, 1, 2. When every ID already equals its position nothing is changed.
            for (int i = 0; i < tracks.Count; i++)
            {
                if (tracks[i].ID != i)
                    need = true;
            }
            if (need)
            {
                for (int i = 0; i < tracks.Count; i++) // нормализация
                    tracks[i].ID = i;
            }
        }

        /// <summary>
        /// Matches by trimmed, case-insensitive name, so the group passed in need not be the same
        /// instance the tracks hold.
        /// </summary>
        public List<MPTrack> GetByGroup(MPTrack.TrackGroup group)
        {
            List<MPTrack> result = new();
            foreach (var track in tracks)
            {
                if (track.Group.Name.Trim().ToLower() == group.Name.Trim().ToLower())
                {
                    result.Add(track);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the list position, not the ID property, of the first track whose trimmed name
        /// matches case-insensitively, or -1.
        /// </summary>
        public int GetIdByName(string name)
            => tracks.FindIndex(x => x.Name.Trim().ToLower() == name.Trim().ToLower());

        /// <summary>
        /// Compares by reference and returns the position, or -1.
        /// </summary>
        public int GetIdByTrack(MPTrack track)
            => tracks.FindIndex(x => x == track);
        /// <summary>
        /// First track flagged as playing, or null when none is.
        /// </summary>
        public MPTrack GetPlayingTrack()
            => tracks.FindAll(x => x.IsPlaying).FirstOrDefault();
        public int GetPlayerTrackId()
            => tracks.FindIndex(x => x.IsPlaying);
        public void ClearPlaying()
            => tracks.ForEach(x => x.IsPlaying = false);
        /// <summary>
        /// Представляет трек во время воспроизведения
        /// </summary>
        public class MPTrack
        {
            /// <summary>
            /// Группа по умолчанию
            /// </summary>
            public const string DefaultGroup = "(default)";
            /// <summary>
            /// Действие после окончания воспроизведения трека
            /// </summary>
            public enum TrackActions
            {
                Stop,
                Next,
                Loop,
                Random,
                NextDelay,
            }
            /// <summary>
            /// Backing field for Action; it holds Stop, the enum's zero value, until a constructor
            /// sets it through the property.
            /// </summary>
            private TrackActions action;
            /// <summary>
            /// Играется ли сейчас трек (актуально для backup)
            /// </summary>
            public bool IsPlaying { get; set; } = false;

            /// <summary>
            /// Возвращает локализованные действия
            /// </summary>
            /// <returns>локализованные действия</returns>
            public static string[] LocalizedActions()
            {
                // The order follows the IDs from GetActionID, not the enum order: index 2 is
                // Random and 3 is Loop, while in TrackActions Loop comes before Random.
                return new[] { "Остановка", "Дальше", "Случайный трек", "Повторять", "Дальше с задержкой" };
            }
            /// <summary>
            /// Получить ID действия по его типу
            /// </summary>
            /// <param name="action">действие</param>
            /// <returns>ID действия</returns>
            public static int GetActionID(TrackActions action)
            {
                // Maps an action to its position in LocalizedActions; the enum cannot simply be
                // cast, because Loop and Random are swapped relative to these IDs.
                switch (action)
                {
                    case TrackActions.Next:
                        return 1;
                    case TrackActions.Random:
                        return 2;
                    case TrackActions.Loop:
                        return 3;
                    case TrackActions.NextDelay:
                        return 4;
                    case TrackActions.Stop:
                    default:
                        return 0;
                }
            }
            /// <summary>
            /// Получить действие по ID
            /// </summary>
            /// <param name="id">ID действия</param>
            /// <returns>действие</returns>
            public static TrackActions GetActionByID(int id)
            {
                // Inverse of GetActionID; any ID outside 1 to 4 falls back to Stop.
                switch (id)
                {
                    case 1:
                        return TrackActions.Next;
                    case 2:
                        return TrackActions.Random;
                    case 3:
                        return TrackActions.Loop;
                    case 4:
                        return TrackActions.NextDelay;
                    default:
                    case 0:
                        return TrackActions.Stop;
                }
            }
            /// <summary>
            /// Название трека
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Путь к треку
            /// </summary>
            public string FileName { get; set; }
            /// <summary>
            /// Действия после окончания воспроизведения
            /// </summary>
            public TrackActions Action
            {
                get => action;
                set
                {
                    // Assigning the current value returns early, so Delay is kept.
                    if (action == value)
                        return;
                    action = value;
                    // Switching to NextDelay loads the default delay from settings, replacing any
                    // earlier Delay.
                    if (value == TrackActions.NextDelay)
                    {
                        Delay = Properties.Settings.Default.DefaultDelay;
                    }
                }
            }
            /// <summary>
            /// ID трека
            /// </summary>
            public int ID { get; set; }
            /// <summary>
            /// Группа трека
            /// </summary>
            public TrackGroup Group { get; set; }

            /// <summary>
            /// Длительность трека
            /// </summary>
            public TimeSpan Duration
            {
                // Each read opens the file with AudioFileReader, so it costs a file open and fails
                // if FileName does not lead to a readable audio file.
                get
                {
                    using AudioFileReader reader = new(FileName);
                    return reader.TotalTime;
                }
            }

            /// <summary>
            /// Used with NextDelay; reset from settings whenever that action is chosen.
            /// </summary>
            public ushort Delay { get; set; }

            public override string ToString()
                => ToJObject().ToString();
            /// <summary>
            /// Action is stored by enum name and read back with Enum.Parse in the JSON constructor;
            /// IsPlaying is not written.
            /// </summary>
            public JObject ToJObject()
            {
                JObject result = new();
                result.Add("name", Name);
                result.Add("file", FileName);
                result.Add("group", Group.ToJson());
                result.Add("id", ID);
                result.Add("action", Action.ToString());
                result.Add("delay", Delay);
                return result;
            }


            /// <summary>
            /// Конструктор трека
            /// </summary>
            public MPTrack()
            {
                Name = "defaultTrack";
                FileName = "";
                Group = new();
                ID = 0;
                // Set through the property, so a NextDelay default would load the default delay,
                // but the next line sets Delay to 0 regardless.
                Action = GetActionByID(Properties.Settings.Default.DefaultTrackAction);
                Delay = 0;
            }
            public MPTrack(JObject json)
            {
                Name = json.Get<string>("name", "");
                FileName = json.Get<string>("file", "");
                Group = new(json.Get<JObject>("group"));
                ID = json.Get<int>("id", 0);
                // Enum.Parse is case-sensitive and throws on an unknown name; during Init that
                // aborts the load through its catch.
                Action = (TrackActions)Enum.Parse(typeof(TrackActions), json.Get<string>("action", "Stop"));
                if (json.ContainsKey("delay"))
                {
                    Delay = json.Get<ushort>("delay", 0);
                }
                else Delay = 0;
            }

            public MPTrack(MPTrack clone)
            {
                Name = clone.Name;
                FileName = clone.FileName;
                // The group is shared by reference, not copied.
                Group = clone.Group;
                // The setter may load the default delay for NextDelay; Delay is copied afterwards,
                // so the source value wins.
                Action = clone.Action;
                ID = clone.ID;
                Delay = clone.Delay;
            }

            /// <summary>
            /// A group is identified by its name, which MPack compares case-insensitively in
            /// GetGroups and GetByGroup. The color is saved through Color.Hex() and read back with
            /// ColorTranslator.FromHtml.
            /// </summary>
            public class TrackGroup
            {
                /// <summary>
                /// Имя группы
                /// </summary>
                public string Name { get; set; } = DefaultGroup;
                /// <summary>
                /// Цвет группы
                /// </summary>
                public Color Color { get; set; } = Color.White;

                public TrackGroup() { }
                public TrackGroup(TrackGroup clone)
                {
                    Name = clone.Name;
                    Color = clone.Color;
                }
                public TrackGroup(JObject json)
                {
                    Name = json.Get<string>("name", DefaultGroup);
                    // group_color is parsed as an HTML color string, the counterpart of what
                    // ToJson writes.
                    Color = ColorTranslator.FromHtml(json.Get<string>("group_color"));
                }

                public override string ToString()
                => ToJson().ToString();
                public JObject ToJson()
                {
                    JObject result = new();
                    result.Add("name", Name);
                    result.Add("group_color", Color.Hex());
                    return result;
                }

                /// <summary>
                /// Возвращает формат для word
                /// </summary>
                /// <returns>Формат для word</returns>
                public Formatting GetFormat()
                {
                    Formatting formatting = new Formatting()
                    {
                        FontColor = Color,
                        Bold = true
                    };
                    // Light colors, with brightness above 0.5 such as white at 1.0, get a dark
                    // gray highlight so the colored text stays readable in Word.
                    if (Color.GetBrightness() > 0.5f)
                        formatting.Highlight = Highlight.darkGray;
                    return formatting;
                }
                /// <summary>
                /// Возвращает цвет текта в зависимости от яркости фонового цвета
                /// </summary>
                /// <returns>Цвет текста</returns>
                public Color GetForeColor()
                {
                    // White (brightness 1.0) gives black text; a dark color such as navy (about
                    // 0.25) gives WhiteSmoke.
                    return Color.GetBrightness() > 0.5f ? Color.Black : Color.WhiteSmoke;

                }
            }
        }
    }
}
