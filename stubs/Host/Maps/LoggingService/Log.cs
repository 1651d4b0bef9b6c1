// Stand-in for the host's logging service: writes to standard error.
using System;

namespace Maps.LoggingService
{
    public static class Log
    {
        public static void Error(object source, string message, Exception exception = null, string method = null)
        {
            Write("ERROR", source, message + (method == null ? "" : " in " + method) + (exception == null ? "" : ": " + exception));
        }

        public static void Info(object source, string message, string method = null)
        {
            Write("INFO", source, message + (method == null ? "" : " in " + method));
        }

        public static void Warning(object source, string message)
        {
            Write("WARNING", source, message);
        }

        public static void Trace(object source, string message, string method = null)
        {
            Write("TRACE", source, message + (method == null ? "" : " in " + method));
        }

        private static void Write(string level, object source, string message)
        {
            Console.Error.WriteLine(level + " " + source?.GetType().Name + ": " + message);
        }
    }
}
