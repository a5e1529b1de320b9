/*
 * The main window owns a single MPack and hands it every file-menu action: open, save as .mpack
 * and export to .zip. When the pack reports a finished load, the list is refilled with one row per
 * track in its group's colours, or left empty with an error status. Status text goes through
 * SetState, which can be called from any thread. On first show the window subscribes to Updater
 * progress and starts the update check; on closing it asks for confirmation unless ForceClose is
 * set, unsubscribes, and backs up a non-empty pack.
 */
using MusicBox.Core;
using MusicBox.YandexMusic;
using System;
using System.Reflection;
using System.Windows.Forms;
using static MusicBox.Core.MPack;

namespace MusicBox
{
    /// <summary>
    /// Главное окно
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// Версия программы
        /// </summary>
        public static Version Version => Assembly.GetExecutingAssembly().GetName().Version;
        /// <summary>
        /// Журнал программы
        /// </summary>
        public static Logger Logger { get; } = new();
        /// <summary>
        /// Закрыть окно без подтверждения
        /// </summary>
        public bool ForceClose { get; set; } = false;
        /// <summary>
        /// Открытый пак
        /// </summary>
        private readonly MPack pack = new();

        public Form1()
        {
            InitializeComponent();
            // Subscribed before any Init call so that every load, including the first, refreshes
            // the list.
            pack.OnLoadDone += Pack_OnLoadDone;
            pack.OnSaveDone += () => SetState("Пак сохранен");
        }

        /// <summary>
        /// Текст в строке состояния
        /// </summary>
        public void SetState(string state)
        {
            // Off the UI thread, Invoke blocks the caller until the re-entered call, now on the UI
            // thread, sets the label.
            if (InvokeRequired)
                Invoke(() => SetState(state));
            else
                toolStripStatusLabel1.Text = state;
        }

        /// <summary>
        /// Включить или выключить элементы окна
        /// </summary>
        public void SetFormEnabled(bool enabled)
        {
            // The status strip stays enabled, so its text and progress bar keep changing while the
            // rest is locked.
            menuStrip1.Enabled = enabled;
            listView1.Enabled = enabled;
        }

        /// <summary>
        /// BeginInvoke queues the update without waiting. The fraction maps to the bar's default
        /// 0–100 range, so 0.375 becomes 37.
        /// </summary>
        private void Updater_onProgressChanged(float progress)
            => BeginInvoke(() => toolStripProgressBar1.Value = (int)(progress * 100));

        private void Pack_OnLoadDone()
        {
            // Cleared before the error check, so a failed load leaves an empty list.
            listView1.Items.Clear();
            if (pack.ErrorOnLoad)
            {
                SetState("Ошибка загрузки пака");
                return;
            }
            foreach (MPTrack track in pack)
            {
                // The third column is the localized action name, found by the action's ID; Loop,
                // for example, shows "Повторять".
                listView1.Items.Add(new ListViewItem(new[] { track.Name, track.Group.Name, MPTrack.LocalizedActions()[MPTrack.GetActionID(track.Action)] })
                {
                    // Light group colours get black text and dark ones WhiteSmoke, as the tests
                    // check.
                    BackColor = track.Group.Color,
                    ForeColor = track.Group.GetForeColor()
                });
            }
            SetState($"Треков: {pack.Count}");
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            Logger.Info($"MusicBox {Version} запущен");
            // Subscribed before Check so that progress from this check reaches the bar.
            Updater.onProgressChanged += Updater_onProgressChanged;
            Updater.Check(this);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any answer other than Yes cancels the close; ForceClose skips the question entirely.
            if (!ForceClose && MessageBox.Show("Закрыть программу?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                e.Cancel = true;
                return;
            }
            // Unsubscribing drops the static Updater event's reference to this closing form.
            Updater.onProgressChanged -= Updater_onProgressChanged;
            // An empty pack writes no backup.
            if (pack.Count > 0)
                pack.SaveAsBackup();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using OpenFileDialog dialog = new() { Filter = "Пак музыки (*.mpack;*.zip)|*.mpack;*.zip" };
            // Cancelling the dialog leaves the current pack as it is.
            if (dialog.ShowDialog() == DialogResult.OK)
                pack.Init(dialog.FileName);
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using SaveFileDialog dialog = new() { Filter = "Пак музыки (*.mpack)|*.mpack" };
            if (dialog.ShowDialog() == DialogResult.OK)
                pack.SaveAsMPack(dialog.FileName);
        }

        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using SaveFileDialog dialog = new() { Filter = "Zip архив (*.zip)|*.zip" };
            // The playlist question comes only after a file is chosen; Yes adds an .m3u8 to the
            // archive.
            if (dialog.ShowDialog() == DialogResult.OK)
                pack.SaveAsZip(dialog.FileName, MessageBox.Show("Добавить плейлист .m3u8?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
        }

        /// <summary>
        /// Modeless window that is not disposed here.
        /// </summary>
        private void yandexMusicToolStripMenuItem_Click(object sender, EventArgs e)
            => new YandexMusicDownloaderForm(this).Show();

        private void sendReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using SendReportForm form = new(this);
            // Modal; the using block disposes the form once it closes.
            form.ShowDialog();
        }
    }
}
