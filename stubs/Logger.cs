/*
 * Stand-in for the host's logging utility: writes each entry as one line, its level first, to
 * standard output.
 */
using System;

namespace Evritra.VantageService.Utilities.LogUtil
{
    public static class Logger
    {
        public static void Info(string message) => Write("INFO", message);

        public static void Warn(string message) => Write("WARN", message);

        public static void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message) => Console.WriteLine($"{level} {message}");
    }
}
