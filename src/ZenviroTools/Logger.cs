using System;
using System.IO;

namespace ZenviroTools
{
    /// <summary>
    /// Appends one dated line a call to the given file: the level, then the exception or message.
    /// </summary>
    public static class Logger
    {
        public static void fatal(String file, Exception ex) { write(file, "FATAL", ex.ToString()); }

        public static void error(String file, Exception ex) { write(file, "ERROR", ex.ToString()); }

        public static void log(String file, Exception ex) { write(file, "LOG", ex.ToString()); }

        public static void debug(String file, String message) { write(file, "DEBUG", message); }

        private static void write(String file, String level, String text)
        {
            File.AppendAllText(file, String.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, text, Environment.NewLine));
        }
    }
}
