/*
 * Writes timestamped log lines to one file in the settings folder, with a single writer shared by
 * all threads under one lock. Open must be called, after Config.Init, before anything is recorded;
 * until then, and after Close or a write failure, every call returns quietly. A failed write
 * closes the writer, so later messages are dropped rather than retried.
 */
using System;
using System.IO;
using System.Text;

namespace Common
{
    // デバッグログ (開いていない時は何もしない)
    public static class SysLog
    {
        private static StreamWriter writer;
        private static readonly object lockObject = new object();

        // 設定フォルダにログファイルを作る
        public static void Open(string fileName)
        {
            lock (lockObject)
            {
                CloseWriter();
                try
                {
                    string path = Path.Combine(Config.v.SettingDirectoryPath, fileName);
                    // Append is off, so each Open starts the file afresh.
                    writer = new StreamWriter(path, false, new UTF8Encoding(false));
                }
                catch
                {
                    writer = null;
                }
            }
        }

        public static void WriteInfo(object sender, string text, string func = null)
        {
            Write("INFO ", sender, text, func);
        }

        public static void WriteError(object sender, string text, string func = null)
        {
            Write("ERROR", sender, text, func);
        }

        // ファイルに書き出す
        public static void FileOut()
        {
            lock (lockObject)
            {
                if (writer == null)
                    return;
                try
                {
                    // Flush pushes buffered lines to the file without closing it; if that fails
                    // the writer is dropped.
                    writer.Flush();
                }
                catch
                {
                    CloseWriter();
                }
            }
        }

        public static void Close()
        {
            lock (lockObject)
            {
                CloseWriter();
            }
        }

        private static void Write(string level, object sender, string text, string func)
        {
            lock (lockObject)
            {
                if (writer == null)
                    return;

                string name = "";
                if (sender != null)
                {
                    // Passing typeof(X), as the static classes do, logs "X" instead of the name of
                    // the Type object's own class.
                    var type = sender as Type ?? sender.GetType();
                    name = type.Name;
                }
                if (!string.IsNullOrEmpty(func))
                    name += "." + func;

                try
                {
                    // Line layout is the local time to milliseconds, the level padded to five
                    // characters in brackets, then Type.func and the text, as in "[ERROR]
                    // Config.Save : message".
                    writer.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " [" + level + "] " + name + " : " + text);
                }
                catch
                {
                    CloseWriter();
                }
            }
        }

        /// <summary>
        /// Callers must hold lockObject; errors from Dispose are ignored so the writer is always
        /// cleared.
        /// </summary>
        private static void CloseWriter()
        {
            if (writer == null)
                return;
            try
            {
                writer.Dispose();
            }
            catch
            {
            }
            writer = null;
        }
    }
}
