/*
 * Collects a name, a contact and a message, optionally with the debug log as Base64, and posts
 * them as a URL-encoded form to a web endpoint. The click handler checks the two required fields
 * and passes the values to SendReport. When sending fails, SendReport can write the same fields as
 * JSON to a ".report" file in the "reports" folder beside the executable. On load, such files are
 * parsed and passed back to SendReport with recoveredReport set. Each file is deleted after a
 * successful resend or when it cannot be read, and kept when the send fails.
 */
using MusicBox.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;

namespace MusicBox
{
    /// <summary>
    /// Форма отчета
    /// </summary>
    public partial class SendReportForm : Form
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="parent">Родительская форма</param>
        public SendReportForm(Form1 parent)
        {
            // The caption is set after InitializeComponent so it replaces the designer's
            // placeholder text.
            InitializeComponent();
            Text = parent.Text;
            // Finds the first MenuStrip whose name contains "menuStrip1" and looks up
            // "sendReportToolStripMenuItem" in it, including nested items; with no strip the
            // null-conditional yields null.
            var item = (parent.RecoursiveControls().ToList()
                        .OfType<MenuStrip>()
                        .FirstOrDefault(x => x.Name.Contains("menuStrip1"))
                        ?.Items
                        .Find("sendReportToolStripMenuItem", true));
            // Find returns an empty array when nothing matches, so both checks are needed; a
            // parent titled "MusicBox" and an item "Send" give "MusicBox - Send".
            if (item != null && item.Length > 0)
            {
                Text += " - " + item[0].Text;
            }
        }

        /// <summary>
        /// Нажатие на кнопку "Отправить"
        /// </summary>
        /// <param name="sender">Объект</param>
        /// <param name="e">Аргументы</param>
        private void button1_Click(object sender, EventArgs e)
        {
            // An empty or whitespace-only name turns the box pink and stops; the contact box is
            // checked only after the name passes, and the message may be empty.
            if (string.IsNullOrEmpty(textBox1.Text) || string.IsNullOrWhiteSpace(textBox1.Text))
            {
                textBox1.BackColor = Color.Pink;
                return;
            }
            // Resetting the colour clears the pink mark once the field is corrected.
            textBox1.BackColor = Color.White;
            if (string.IsNullOrEmpty(textBox2.Text) || string.IsNullOrWhiteSpace(textBox2.Text))
            {
                textBox2.BackColor = Color.Pink;
                return;
            }
            textBox2.BackColor = Color.White;
            // With the box ticked, the whole log file is read here; a missing log is sent empty.
            SendReport(textBox1.Text, textBox2.Text, richTextBox1.Text, checkBox1.Checked ? Base64EncodeFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "debug.log")) : "");
        }

        /// <summary>
        /// Returns true only for an HTTP 200 reply; recoveredReport is set when resending saved
        /// files on load.
        /// </summary>
        private bool SendReport(string name, string contacts, string message, string fileAsBase64, bool recoveredReport = false)
        {
            string cred = Properties.Resources.cred;
            // The field names are the keys that the saved JSON and the loader use; "auth" is never
            // saved.
            var content = new FormUrlEncodedContent(new[]
            {
                    new KeyValuePair<string, string>("auth", cred),
                    new KeyValuePair<string, string>("name", name),
                    new KeyValuePair<string, string>("contact", contacts),
                    new KeyValuePair<string, string>("message", message),
                    new KeyValuePair<string, string>("log", fileAsBase64),
                });
            try
            {
                using HttpClient httpClient = new();
                // Result blocks the UI thread until the reply arrives; any status other than OK,
                // including other 2xx codes, is treated as a failure below.
                using HttpResponseMessage responce = httpClient.PostAsync(Properties.Settings.Default.ReportURL, content).Result;
                string resultContent = responce.Content.ReadAsStringAsync().Result;
                if (responce.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception(responce.StatusCode.ToString());
                }
                MessageBox.Show("Сообщение отправлено успешно", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Resends leave the dialog open so the loading loop can go on and the user can
                // still write a new report.
                if (!recoveredReport)
                {
                    Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Form1.Logger?.Error("Ошибка отправки отчета:");
                Form1.Logger?.Error(ex);
                // A resend already has its file on disk, so only an error is shown and no save is
                // offered.
                if (recoveredReport)
                {
                    MessageBox.Show("Произошла ошибка при отправке сообщения", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (MessageBox.Show("Произошла ошибка при отправке сообщения\nСохранить ваше сообщение для последующей отправки вручную?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    try
                    {
                        // The values are read back out of the form content; "auth" is left out of
                        // the JSON.
                        var requestContent = content.ReadAsFormDataAsync().Result;
                        JObject obj = new()
                        {
                            { "name", requestContent["name"] },
                            { "contact", requestContent["contact"] },
                            { "message", requestContent["message"] },
                            { "log", requestContent["log"] }
                        };
                        string reports = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports");
                        Directory.CreateDirectory(reports);
                        // A random name keeps earlier saved reports from being overwritten, and
                        // the ".report" extension is what the loader searches for.
                        string path = Path.Combine(reports, Path.GetRandomFileName() + ".report");
                        using StreamWriter wr = new(path);
                        wr.Write(obj.ToShortString());
                        MessageBox.Show("Файл сообщения сохранен в\n" + path, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch
                    {
                        // If creating the folder or writing the file fails, the report is not kept
                        // anywhere.
                        MessageBox.Show("Не удалось сохранить сообщение\nСудя по всему, что-то очень серьезно поломалось :(\nИзвините :(", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // False is returned whether or not the report was saved.
                return false;
            }
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of the text, so "ab" becomes "YWI=".
        /// </summary>
        private string Base64EncodeString(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        private string Base64EncodeFile(string path)
        {
            return File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : "";
        }

        private void SendReportForm_Load(object sender, EventArgs e)
        {
            DirectoryInfo info = new(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports"));
            if (!info.Exists)
            {
                return;
            }
            // Only files directly in the folder with the ".report" extension are offered.
            FileInfo[] files = info.GetFiles("*.report");
            if (files.Length == 0)
            {
                return;
            }
            // Answering No leaves the files in place, so they are offered again the next time the
            // dialog opens.
            if (MessageBox.Show($"Обнаружено {files.Length} не отправленных файла(ов) сообщений. Попробовать отправить их?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                foreach (FileInfo item in files)
                {
                    try
                    {
                        JObject obj;
                        using (StreamReader rd = new(item.FullName))
                        {
                            obj = JObject.Parse(rd.ReadToEnd());
                        }
                        // A null from Get for any of the four fields throws, which sends control
                        // to the catch that deletes the file.
                        string? name = obj.Get<string>("name");
                        if (name == null)
                        {
                            throw new Exception();
                        }
                        string? contact = obj.Get<string>("contact");
                        if (contact == null)
                        {
                            throw new Exception();
                        }
                        string? message = obj.Get<string>("message");
                        if (message == null)
                        {
                            throw new Exception();
                        }
                        string? log = obj.Get<string>("log");
                        if (log == null)
                        {
                            throw new Exception();
                        }
                        // On failure SendReport shows its own error, and the file stays for a
                        // later attempt.
                        if (SendReport(name, contact, message,
                            log, true))
                        {
                            File.Delete(item.FullName);
                        }
                    }
                    catch
                    {
                        // Files that cannot be read or parsed are deleted rather than offered
                        // again.
                        File.Delete(item.FullName);
                    }
                }
            }
        }
    }
}
