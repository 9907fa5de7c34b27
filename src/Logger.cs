/*
 * Forwards the library's warning, error, info and fatal messages to delegates the host assigns; a
 * level whose delegate is null drops its messages.
 */
using System;

namespace JaldeMex.SutBrick
{
    public static class Logger
    {
        public delegate void LogMethod(string msg);

        /// <summary>
        /// These are public fields, so the host sets them directly, and several handlers can be
        /// chained with +=.
        /// </summary>
        public static LogMethod WarnLogger;
        public static LogMethod ErrorLogger;
        public static LogMethod InfoLogger;
        public static LogMethod FatalLogger;

        internal static void LogWarn(String msg)
        {
            WarnLogger?.Invoke(msg);
        }

        internal static void LogError(String msg)
        {
            ErrorLogger?.Invoke(msg);
        }

        internal static void LogInfo(String msg)
        {
            InfoLogger?.Invoke(msg);
        }

        internal static void LogFatal(String msg)
        {
            FatalLogger?.Invoke(msg);
        }
    }
}
