/*
 * Small extension helpers that share no state: a JSON lookup that falls back to a default,
 * single-line JSON text, a colour as #RRGGBB, a depth-first walk over nested controls, a
 * progress-bar state change sent as a window message, and an HTTP download streamed into the
 * caller's stream. Hex drops the alpha channel and writes each channel as two upper-case hex
 * digits, so (10, 20, 30) becomes "#0A141E".
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MusicBox.Core
{
    public static class Extensions
    {
        /// <summary>
        /// Значение ключа или значение по умолчанию, если ключа нет
        /// </summary>
        public static T Get<T>(this JObject obj, string key, T defaultValue = default)
            => obj.TryGetValue(key, out JToken value) ? value.ToObject<T>() : defaultValue;

        /// <summary>
        /// JSON в одну строку
        /// </summary>
        public static string ToShortString(this JToken token)
            => token.ToString(Newtonsoft.Json.Formatting.None);

        /// <summary>
        /// Цвет в виде #RRGGBB
        /// </summary>
        public static string Hex(this Color color)
            => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

        /// <summary>
        /// Все дочерние элементы, включая вложенные
        /// </summary>
        public static IEnumerable<Control> RecoursiveControls(this Control control)
        {
            foreach (Control child in control.Controls)
            {
                // Each child is yielded before its own descendants, so a panel holding a button
                // gives the panel, then the button, then the panel's next sibling.
                yield return child;
                // Each level of nesting adds one more nested iterator, so every descendant passes
                // up through all the enumerators above it.
                foreach (Control nested in child.RecoursiveControls())
                    yield return nested;
            }
        }

        /// <summary>
        /// Used only by SetState; reading bar.Handle there creates the bar's window handle if it
        /// does not exist yet.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Состояние полосы прогресса: 1 - обычное, 2 - ошибка
        /// </summary>
        public static void SetState(this ProgressBar bar, int state)
            => SendMessage(bar.Handle, 0x410, (IntPtr)state, IntPtr.Zero);

        /// <summary>
        /// Скачивает данные в поток, сообщая долю полученного (от 0 до 1)
        /// </summary>
        public static async Task DownloadDataAsync(this HttpClient client, string url, Stream destination, IProgress<float> progress = null, CancellationToken cancellationToken = default)
        {
            using HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            // A failing status throws before anything is written, so the destination stream is
            // left untouched.
            response.EnsureSuccessStatusCode();
            // Null when the reply carries no length; then the loop below copies everything but
            // reports no progress.
            long? length = response.Content.Headers.ContentLength;
            using Stream source = await response.Content.ReadAsStreamAsync();
            byte[] buffer = new byte[81920];
            // Counted as long so replies over 2 GB do not overflow.
            long received = 0;
            int read;
            // The loop ends when a read returns 0 at end of stream; the token cancels both reads
            // and writes.
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
            {
                await destination.WriteAsync(buffer, 0, read, cancellationToken);
                received += read;
                // A null or zero length makes the lifted comparison false, which skips the
                // division; Math.Min caps the value at 1 if more bytes arrive than announced. For
                // 200000 bytes, two full buffers give 163840 / 200000 = 0.8192, and the last 36160
                // bytes give 1.
                if (length > 0)
                    progress?.Report(Math.Min(1f, (float)received / length.Value));
            }
        }
    }
}
