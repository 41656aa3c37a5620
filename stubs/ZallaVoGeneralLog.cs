// Stand-in for ZallaVoGeneralLog (the host's logging library): error lines go to Log/<name>.log.
using System;
using System.IO;

namespace ZallaVoGeneralLog.Extension
{
    public static class LogExtension
    {
        /// <summary>
        /// Appends the text with a timestamp to Log/logName.log under the current directory.
        /// </summary>
        public static void LogErrorWrite(this string text, string logName)
        {
            Directory.CreateDirectory("Log");
            File.AppendAllText(Path.Combine("Log", logName + ".log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text + Environment.NewLine);
        }
    }
}
