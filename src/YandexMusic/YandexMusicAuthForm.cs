using MusicBox.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace MusicBox.YandexMusic
{
    /// <summary>
    /// Окно входа в Яндекс Музыку: пользователь входит в браузере и вставляет адрес, на котором
    /// он закончил, а параметры после '#' (access_token и др.) попадают в authParams
    /// </summary>
    public partial class YandexMusicAuthForm : Form
    {
        /// <summary>
        /// Параметры из адреса после '#'
        /// </summary>
        public Dictionary<string, string> authParams = new();
        /// <summary>
        /// Ошибка разбора адреса
        /// </summary>
        public Exception error;

        public YandexMusicAuthForm(Form parent)
        {
            InitializeComponent();
            Text = parent.Text + " - Авторизация";
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(Settings.Default.YMAuthURL);
            }
            catch (Exception ex)
            {
                Form1.Logger.Error(ex);
                MessageBox.Show("Не удалось открыть браузер. Откройте адрес вручную:\n" + Settings.Default.YMAuthURL, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                var url = textBox1.Text.Trim();
                authParams = url.Substring(url.IndexOf('#') + 1)
                    .Split('&')
                    .Select(x => x.Split('='))
                    .ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1]));
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                error = ex;
                DialogResult = DialogResult.Abort;
            }
        }
    }
}
