// Stand-in for the device engine library AimoFX, which can't be had here: its log file writer.
using System;
using System.IO;

namespace AimoFX
{
    public static class Logger
    {
        public enum Level
        {
            ALL,
            DEBUG,
            WARNING,
            OFF
        }

        private static readonly object fileLock = new object();
        private static string file;
        private static Level level;

        public static bool Initialized { get; private set; }

        public static void Init(string file, Level level)
        {
            lock (fileLock)
            {
                Logger.file = file;
                Logger.level = level;
                Initialized = true;
            }
        }

        /// <summary>
        /// Appends a line when the logger is initialised, its level is not OFF and the message's
        /// level is at or above it.
        /// </summary>
        public static void Write(Level messageLevel, string format, params object[] args)
        {
            lock (fileLock)
            {
                if (!Initialized || level == Level.OFF || messageLevel < level)
                    return;
                File.AppendAllText(file, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}{3}", DateTime.Now, messageLevel, string.Format(format, args), Environment.NewLine));
            }
        }

        public static void Write(Level level, Exception e)
        {
            Write(level, "{0}", e);
        }
    }
}
