/*
 * Drives one download session: the window loads, CheckAuth signs in with the saved token on a
 * background task and unlocks the link box, then the download button turns the link into track
 * ids, resolves every id to a name and address in parallel, and saves the files one after another.
 * Every touch of the controls from background code goes through Invoke or BeginInvoke. The client
 * field stays null until sign-in succeeds, so later calls reach it through ?. and quietly yield
 * nothing before then. downloadLinks is shared between the resolving and saving steps, and
 * currentTask tells FormClosing whether saving is still running.
 */
using MusicBox.Core;
using MusicBox.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Yandex.Music.Api.Models.Account;
using Yandex.Music.Client;
using Yandex.Music.Client.Extensions;

namespace MusicBox.YandexMusic
{
    public class YandexMusicDownloaderForm : Form
    {
        Form ParentMainForm;
        YandexMusicClient client;
        Task currentTask;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox authStatusTextBox;
        private Button button1;
        private Label label2;
        private Panel panel1;
        private TextBox textBox1;
        private Button button2;
        private Label label3;
        private LinkLabel linkLabel1;
        private Label label4;
        private LinkLabel linkLabel2;
        private Label label5;
        private LinkLabel linkLabel3;
        private ProgressBar progressBar1;
        /// <summary>
        /// Holds one entry per resolved track, where null marks a track whose lookup failed; it is
        /// cleared on each download click, filled by GetDownloadTracks and read by DownloadFiles.
        /// </summary>
        List<(string Name, string URL)?> downloadLinks= new List<(string Name, string URL)?>();
        public YandexMusicDownloaderForm(Form parent)
        {
            InitializeComponent();
            Text = parent.Text + " [YM_Beta]";
            ParentMainForm = parent;
        }

        /// <summary>
        /// Opens the sign-in dialog modally; on OK with an access_token the token is saved to
        /// settings and CheckAuth runs again to sign in with it.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                using var frm = new YandexMusicAuthForm(ParentMainForm);
                var dialogResult = frm.ShowDialog();
                if (dialogResult == DialogResult.OK && frm.authParams.ContainsKey("access_token"))
                {
                    Settings.Default.YMToken = frm.authParams["access_token"] ?? "";
                    Settings.Default.Save();
                    CheckAuth();
                }
                else if (dialogResult == DialogResult.Abort)
                {
                    authStatusTextBox.Text = "Произошла ошибка " + frm.error?.Message;
                    authStatusTextBox.ForeColor = Color.DarkRed;
                }
                else
                {
                    authStatusTextBox.Text = "Авторизация отменена";
                    authStatusTextBox.ForeColor = Color.DarkRed;
                }
                return;
            }
            catch (Exception ex)
            {
                Form1.Logger.Error(ex);
                authStatusTextBox.Text = "Произошла ошибка " + ex.Message;
                authStatusTextBox.ForeColor = Color.DarkRed;
            }
        }

        private void YandexMusicDownloaderForm_Load(object sender, EventArgs e)
        {
            textBox1.Focus();
            CheckAuth();
        }

        /// <summary>
        /// Runs sign-in off the UI thread so the window stays responsive; an empty token, a
        /// rejected token and a thrown error all re-enable button1 with a status message, while
        /// success disables it and enables the link box and download button.
        /// </summary>
        void CheckAuth()
        {
            Task.Factory.StartNew(() =>
            {
                var token = Settings.Default.YMToken;
                if (string.IsNullOrEmpty(token))
                {
                    Invoke(new Action(() =>
                    {
                        button1.Enabled = true;
                        authStatusTextBox.Text = "Данные отсутствуют";
                        authStatusTextBox.ForeColor = Color.DarkRed;
                        authStatusTextBox.BackColor = authStatusTextBox.BackColor;
                    }));
                    return;
                }
                try
                {
                    client = new YandexMusicClient();
                    var isAuthorized = client.Authorize(token);
                    if (!isAuthorized)
                    {
                        BeginInvoke(new Action(() =>
                        {
                            button1.Enabled = true;
                            authStatusTextBox.Text = "Данные устарели";
                            authStatusTextBox.BackColor = authStatusTextBox.BackColor;
                            authStatusTextBox.ForeColor = Color.DarkRed;
                        }));
                        return;
                    }
                    YLoginInfo acc = client.GetLoginInfo();
                    var userFullName = acc.FirstName + " " + acc.LastName;
                    Invoke(new Action(() =>
                    {
                        try
                        {
                            button1.Enabled = false;
                            authStatusTextBox.ForeColor = Color.DarkGreen;
                            authStatusTextBox.BackColor = authStatusTextBox.BackColor;
                            authStatusTextBox.Text = "Добро пожаловать, " + userFullName;
                            textBox1.Enabled = true;
                            button2.Enabled = true;
                            textBox1.Focus();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                        }
                    }));
                    
                }
                catch (Exception ex)
                {
                    Form1.Logger.Error(ex);
                    BeginInvoke(new Action(() =>
                    {
                        button1.Enabled = true;
                        authStatusTextBox.Text = "Ошибка входа";
                        authStatusTextBox.BackColor = authStatusTextBox.BackColor;
                        authStatusTextBox.ForeColor = Color.DarkRed;
                    }));
                }                
            });
        }

        private void button2_Click(object sender, EventArgs e)
        {
            downloadLinks.Clear();
            (YandexParser.IDType type, string id) model = YandexParser.ParseURL(textBox1.Text);
            List<string> idsToDownload = new List<string>();
            // ParseURL gives a null id only for empty text; an unrecognised link returns an empty
            // id and reaches the default branch with no ids.
            if (model.id == null)
                return;

            // A failed album or playlist lookup reaches Wait as an AggregateException.
            try
            {
                switch (model.type)
                {
                    case YandexParser.IDType.Track:
                        idsToDownload.Add(model.id);
                        break;
                    case YandexParser.IDType.Album:
                    
                        // The album is fetched on a task, and Wait blocks the UI thread until it is
                        // done; its volumes are nested track lists, flattened here into one id list.
                        Task taskAlbum = new Task(() =>
                        {
                            var volumes = client?.GetAlbum(model.id)?.WithTracks().Volumes;
                            if (volumes != null)
                            {
                                foreach (var volume in volumes)
                                    foreach (var track in volume)
                                        idsToDownload.Add(track.Id);
                            }
                        });
                        taskAlbum.Start();
                        taskAlbum.Wait();
                        break;
                    case YandexParser.IDType.Playlist:
                    
                        Task taskPlaylist = new Task(() =>
                        {
                            // ParseURL encodes a playlist as owner#number, so for users/u1/playlists/3
                            // the id u1#3 splits into GetPlaylist("u1", "3").
                            var _model = model.id.Split('#');
                            var playlist = client?.GetPlaylist(_model[0], _model[1]).Tracks;
                            if (playlist != null)
                            {
                                foreach (var track in playlist)
                                    idsToDownload.Add(track.Id);
                            }
                        });
                        taskPlaylist.Start();
                        taskPlaylist.Wait();
                        break;
                    default:

                        break;
                }
            }
            catch (AggregateException ex)
            {
                Form1.Logger.Error(ex);
                MessageBox.Show("Произошла ошибка " + ex.InnerException?.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            textBox1.Enabled = false;
            button2.Enabled = false;
            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.MarqueeAnimationSpeed = 1;

            // Blocks the UI thread until every id has been resolved into downloadLinks.
            GetDownloadTracks(idsToDownload.ToArray());

            progressBar1.Style = ProgressBarStyle.Continuous;

            // A null entry means at least one track could not be resolved; the bar state changes,
            // but the remaining tracks still download.
            if (downloadLinks.Contains(null))
            {
                progressBar1.SetState(2);
            }
            // Saving runs in the background; once DownloadFiles finishes, the controls are
            // re-enabled and the bar reset on the UI thread, and currentTask is cleared for
            // FormClosing.
            Task.Factory.StartNew(() =>
            {
                currentTask = Task.Run(async () =>
                {
                    await DownloadFiles(dialog.SelectedPath);
                    Invoke(new Action(() =>
                    {
                        progressBar1.SetState(1);
                        textBox1.Enabled = true;
                        button2.Enabled = true;
                        textBox1.Text = string.Empty;
                        progressBar1.Value= 0;
                    }));
                    currentTask = null;
                });
            });            
        }

        /// <summary>
        /// Starts one task per id, then waits for all of them; entries are appended under a lock in
        /// completion order, not in id order, and a missing track or any exception adds null.
        /// </summary>
        void GetDownloadTracks(string[] trackIds)
        {
            List<Task> tasks = new List<Task>();
            foreach (var id in trackIds)
            {
                var t = new Task(() =>
                {
                    try
                    {
                        var track = client?.GetTrack(id);
                        if (track == null)
                        {
                            lock (downloadLinks)
                                downloadLinks.Add(null);
                            return;
                        }
                        string link = track.GetLink();
                        string trackname = "";

                        // Joins the artists with commas before the title, so artists A and B with
                        // title T give "A, B - T".
                        for(int i = 0; i< track.Artists.Count; i++)
                        {
                            var artist = track.Artists[i];
                            trackname += artist.Name;
                            if (i != track.Artists.Count - 1)
                                trackname += ", ";
                        }
                        trackname += " - " + track.Title;
                        lock (downloadLinks)
                            downloadLinks.Add((trackname, link));
                    }
                    catch
                    {
                        lock (downloadLinks)
                            downloadLinks.Add(null);
                    }

                });
                tasks.Add(t);
            }
            foreach (var t in tasks)
                t.Start();
            Task.WaitAll(tasks.ToArray());
        }

        /// <summary>
        /// Saves the files one at a time in list order, skipping failed entries and entries without
        /// an address; each file is named after its escaped track name plus .mp3 inside dir.
        /// </summary>
        async Task DownloadFiles(string dir)
        {
            foreach (var track in downloadLinks)
            {
                if (track.HasValue && track.Value.URL != null)
                {
                    await DownloadFile(track.Value.URL, Path.Combine(dir, GetEscapedString(track.Value.Name) + ".mp3"));
                }
            }
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file of the same name; any failure, including a
        /// network error, is swallowed and returns false.
        /// </summary>
        async Task<bool> DownloadFile(string url, string file)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var progressHandler = new Progress<float>();
                    // The reported value is scaled by 100 onto the bar's default 0 to 100 range,
                    // so 0.5 becomes 50; the update is marshalled because the progress callback
                    // may not arrive on the UI thread.
                    progressHandler.ProgressChanged += (_, v) =>
                    {
                        try { progressBar1.Invoke(()=> progressBar1.Value = (int)(v*100)); }
                        // Saving goes on when the window is closed anyway, and its bar is then gone.
                        catch (InvalidOperationException) { }
                    };

                    using (var fl = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
                    {

                        await client.DownloadDataAsync(url, fl, progressHandler);
                    }
                }

                return true;
            }catch
            {                
                return false;
            }
            
        }

        private void YandexMusicDownloaderForm_DpiChanged(object sender, DpiChangedEventArgs e)
        {

        }

        /// <summary>
        /// Asks for confirmation only while a save task exists and is unfinished; a null
        /// currentTask counts as finished, so closing then goes ahead without a prompt.
        /// </summary>
        private void YandexMusicDownloaderForm_FormClosing(object sender, FormClosingEventArgs e)
        {

            if (!(currentTask?.IsCompleted ?? true) && MessageBox.Show("", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
            {
                e.Cancel = true;
            }
            return;
        }

         /// <summary>
         /// Replaces characters that Windows forbids in file names, plus the apostrophe, with
         /// underscores, so "AC/DC - T?" becomes "AC_DC - T_".
         /// </summary>
         string GetEscapedString(string input)
        {
            return input.
                Replace('<', '_').
                Replace('>', '_').
                Replace(':', '_').
                Replace('"', '_').
                Replace('\'', '_').
                Replace('/', '_').
                Replace('\\', '_').
                Replace('|', '_').
                Replace('?', '_').
                Replace('*', '_');
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// button1, textBox1 and button2 start disabled here and are enabled only by CheckAuth's
        /// results.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            authStatusTextBox = new TextBox();
            button1 = new Button();
            label2 = new Label();
            panel1 = new Panel();
            textBox1 = new TextBox();
            button2 = new Button();
            label3 = new Label();
            linkLabel1 = new LinkLabel();
            label4 = new Label();
            linkLabel2 = new LinkLabel();
            label5 = new Label();
            linkLabel3 = new LinkLabel();
            progressBar1 = new ProgressBar();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 9);
            label1.Name = "label1";
            label1.Size = new Size(112, 15);
            label1.TabIndex = 0;
            label1.Text = "Состояние доступа";
            // 
            // authStatusTextBox
            // 
            authStatusTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            authStatusTextBox.Location = new Point(130, 6);
            authStatusTextBox.Name = "authStatusTextBox";
            authStatusTextBox.ReadOnly = true;
            authStatusTextBox.Size = new Size(239, 23);
            authStatusTextBox.TabIndex = 1;
            authStatusTextBox.TabStop = false;
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button1.Enabled = false;
            button1.Location = new Point(375, 5);
            button1.Name = "button1";
            button1.Size = new Size(107, 23);
            button1.TabIndex = 2;
            button1.Text = "Авторизоваться";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(12, 58);
            label2.Name = "label2";
            label2.Size = new Size(219, 15);
            label2.TabIndex = 3;
            label2.Text = "Ссылка на трек, альбом или плейлист";
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Location = new Point(12, 46);
            panel1.Name = "panel1";
            panel1.Size = new Size(474, 1);
            panel1.TabIndex = 4;
            // 
            // textBox1
            // 
            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox1.Enabled = false;
            textBox1.Location = new Point(12, 76);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(389, 23);
            textBox1.TabIndex = 5;
            // 
            // button2
            // 
            button2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button2.Enabled = false;
            button2.Location = new Point(407, 76);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 6;
            button2.Text = "Скачать";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(12, 102);
            label3.Name = "label3";
            label3.Size = new Size(142, 15);
            label3.TabIndex = 7;
            label3.Text = "Пример ссылки на трек:";
            // 
            // linkLabel1
            // 
            linkLabel1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new Point(205, 102);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new Size(277, 15);
            linkLabel1.TabIndex = 8;
            linkLabel1.TabStop = true;
            linkLabel1.Text = "https://music.yandex.ru/album/XXXXX/track/XXXX";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(12, 120);
            label4.Name = "label4";
            label4.Size = new Size(170, 15);
            label4.TabIndex = 9;
            label4.Text = "Пример ссылки на плейлист:";
            // 
            // linkLabel2
            // 
            linkLabel2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            linkLabel2.AutoSize = true;
            linkLabel2.Location = new Point(186, 120);
            linkLabel2.Name = "linkLabel2";
            linkLabel2.Size = new Size(305, 15);
            linkLabel2.TabIndex = 10;
            linkLabel2.TabStop = true;
            linkLabel2.Text = "https://music.yandex.ru/users/USERNAME/playlists/XXX";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(12, 138);
            label5.Name = "label5";
            label5.Size = new Size(160, 15);
            label5.TabIndex = 11;
            label5.Text = "Пример ссылки на альбом:";
            // 
            // linkLabel3
            // 
            linkLabel3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            linkLabel3.AutoSize = true;
            linkLabel3.Location = new Point(269, 138);
            linkLabel3.Name = "linkLabel3";
            linkLabel3.Size = new Size(213, 15);
            linkLabel3.TabIndex = 12;
            linkLabel3.TabStop = true;
            linkLabel3.Text = "https://music.yandex.ru/album/XXXXX";
            // 
            // progressBar1
            // 
            progressBar1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            progressBar1.Location = new Point(12, 176);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(474, 23);
            progressBar1.TabIndex = 13;
            // 
            // YandexMusicDownloaderForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(494, 211);
            Controls.Add(progressBar1);
            Controls.Add(linkLabel3);
            Controls.Add(label5);
            Controls.Add(linkLabel2);
            Controls.Add(label4);
            Controls.Add(linkLabel1);
            Controls.Add(label3);
            Controls.Add(button2);
            Controls.Add(textBox1);
            Controls.Add(panel1);
            Controls.Add(label2);
            Controls.Add(button1);
            Controls.Add(authStatusTextBox);
            Controls.Add(label1);
            MinimumSize = new Size(510, 250);
            Name = "YandexMusicDownloaderForm";
            Text = "YandexMusicDownloaderForm";
            FormClosing += new FormClosingEventHandler(YandexMusicDownloaderForm_FormClosing);
            Load += new EventHandler(YandexMusicDownloaderForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
