/*
 * Appends one line per call to log/debug.log under the program's base folder, as "[timestamp]
 * [LEVEL] text", with exceptions written in full through ToString.
 */
using System;
using System.IO;

namespace MusicBox.Core
{
    /// <summary>
    /// Журнал программы (log/debug.log рядом с программой)
    /// </summary>
    public class Logger
    {
        private readonly string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "debug.log");

        public void Info(string message) => Write("INFO", message);

        public void Warninig(Exception ex) => Write("WARNING", ex.ToString());

        public void Error(Exception ex) => Write("ERROR", ex.ToString());

        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            // The lock covers only this instance; Form1 shares one static Logger, so its writes do
            // not interleave.
            lock (this)
            {
                // Recreated on every write, so a deleted log folder is simply made again.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllText(file, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
