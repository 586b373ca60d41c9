using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace MTail3.Commons
{
    /// <summary>
    /// ログ出力クラス
    /// Writes to "&lt;exe name&gt;.log" in Env.RootDir the messages at or above the level that
    /// SetLogger was given (Debug, Info or Error; anything else counts as Info).
    /// </summary>
    public class Log
    {
        private enum Level { Debug = 0, Info = 1, Error = 2 }

        private static readonly Log instance = new Log();

        private readonly object writeLock = new object();
        private Level level = Level.Info;
        private string filePath;

        private Log()
        {
            var entry = Assembly.GetEntryAssembly();
            // GetEntryAssembly can return null; the log name then falls back to
            // Env.AppFileNameWithoutExtension.
            var name = entry != null ? Path.GetFileNameWithoutExtension(entry.Location) : Env.AppFileNameWithoutExtension;
            filePath = Path.Combine(Env.RootDir, name + ".log");
        }

        /// <summary>
        /// 出力レベルを設定する
        /// </summary>
        public static void SetLogger(string logLevel)
        {
            Level parsed;
            // TryParse also accepts numbers and comma lists. IsDefined drops undefined numbers,
            // and the name comparison drops numeric forms such as "2" and lists such as
            // "Debug,Info". Only the names Debug, Info and Error are taken, in any case and with
            // outer spaces allowed. A null level fails TryParse and gives Info before Trim is
            // reached.
            instance.level = Enum.TryParse(logLevel, true, out parsed) && Enum.IsDefined(typeof(Level), parsed) && string.Equals(parsed.ToString(), logLevel.Trim(), StringComparison.OrdinalIgnoreCase) ? parsed : Level.Info;
        }

        public static Log GetInstance()
        {
            return instance;
        }

        public void AppStart()
        {
            Write(Level.Info, "アプリケーション開始", null);
        }

        public void AppEnd()
        {
            Write(Level.Info, "アプリケーション終了", null);
        }

        public void Error(string message, Exception exception)
        {
            Write(Level.Error, message, exception);
        }

        public void Debug(string message)
        {
            Write(Level.Debug, message, null);
        }

        public void Debug(string message, Exception exception)
        {
            Write(Level.Debug, message, exception);
        }

        private void Write(Level messageLevel, string message, Exception exception)
        {
            // Debug < Info < Error, so a message passes only at or above the set level.
            if (messageLevel < level) return;
            var text = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] {2}\r\n", DateTime.Now, messageLevel, message);
            if (exception != null) text += exception + "\r\n";
            try
            {
                // The lock keeps appends from several threads apart, so entries do not interleave.
                lock (writeLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    File.AppendAllText(filePath, text, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the program.
            }
        }
    }
}
