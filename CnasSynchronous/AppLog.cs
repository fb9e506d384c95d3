/*
 * Appends one timestamped line per call to a daily log file under the program directory, creating
 * the folder when needed.
 */
using System;
using System.IO;

namespace CnasSynchronousCommon
{
    /// <summary>
    /// 日志
    /// </summary>
    public static class AppLog
    {
        /// <summary>
        /// 在程序目录下 Log 文件夹的当日日志中追加一行带时间的信息
        /// </summary>
        public static void ServiceInfo(string message)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            // CreateDirectory does nothing if the folder already exists, so calling it on every
            // write is harmless and covers a deleted folder.
            Directory.CreateDirectory(dir);
            // The file name comes from the yyyyMMdd format, so each calendar day starts a new file
            // and later calls that day append to it.
            File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
