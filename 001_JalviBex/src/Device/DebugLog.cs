/*
 * Debug logging entry points whose bodies are all empty. Each one is marked Conditional("DEBUG"),
 * so calls to them, including the work of building their arguments, are left out of any calling
 * build without DEBUG defined. Even where the calls remain, nothing is written. The private
 * constructor stops the class from being instantiated.
 */
using System.Diagnostics;

namespace Device
{
    public class DebugLog
    {
        /// <summary>
        /// These three values are meant for the level parameter of LogCode and LogCodeFormat and
        /// their object variants.
        /// </summary>
        public static int LevelNone = 0;
        public static int LevelError = 1;
        public static int LevelVerbose = 2;
        private DebugLog()
        {
        }
        [Conditional("DEBUG")]
        public static void LogFlag(bool value)
        {
        }
        [Conditional("DEBUG")]
        public static void LogMessage(string message)
        {
        }
        [Conditional("DEBUG")]
        public static void LogMark()
        {
        }
        [Conditional("DEBUG")]
        public static void LogNewLine()
        {
        }
        [Conditional("DEBUG")]
        public static void LogLine(string message)
        {
        }
        [Conditional("DEBUG")]
        public static void LogCode(int level, string source, string message)
        {
        }
        [Conditional("DEBUG")]
        public static void LogCodeObject(int level, object source, string message)
        {
        }
        /// <summary>
        /// In a DEBUG build the params array is still built at each call site, even though the body
        /// ignores it.
        /// </summary>
        [Conditional("DEBUG")]
        public static void LogFormat(string format, params object[] args)
        {
        }
        [Conditional("DEBUG")]
        public static void LogCodeFormat(int level, string source, string format, params object[] args)
        {
        }
        [Conditional("DEBUG")]
        public static void LogCodeObjectFormat(int level, object source, string format, params object[] args)
        {
        }
    }
}
