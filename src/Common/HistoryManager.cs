/*
 * Keeps a newest-first list of opened book paths, shared between threads under one lock and stored
 * in History.xml. Load builds a new list outside the lock and swaps it in, Add moves a path to the
 * front, and Save copies the list under the lock and writes the copy, so file I/O never holds the
 * lock. Config.Init must set the history path first; without it Load yields an empty list and Save
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Common
{
    // ページビューアで開いた本の履歴 (新しい順, History.xml)
    public static class HistoryManager
    {
        private static List<string> history = new List<string>();
        private static readonly object lockObject = new object();

        public static void Load()
        {
            var list = new List<string>();
            try
            {
                string path = Config.v.HistoryFilePath;
                if (path != null && File.Exists(path))
                {
                    List<string> loaded;
                    using (var sr = new StreamReader(path, new UTF8Encoding(false)))
                    {
                        var xs = new XmlSerializer(typeof(List<string>));
                        loaded = (List<string>)xs.Deserialize(sr);
                    }
                    foreach (var p in loaded)
                    {
                        // Empty entries are dropped and a duplicate keeps only its first, newest,
                        // position.
                        if (!string.IsNullOrEmpty(p) && !list.Contains(p))
                            list.Add(p);
                    }
                }
            }
            catch (Exception ex)
            {
                SysLog.WriteError(typeof(HistoryManager), ex.ToString(), "Load");
                // A partly read file leaves nothing: the whole history starts empty.
                list.Clear();
            }

            lock (lockObject)
            {
                history = list;
            }
        }

        public static void Save()
        {
            string path = Config.v.HistoryFilePath;
            if (path == null)
                return;

            List<string> list;
            lock (lockObject)
            {
                list = new List<string>(history);
            }

            try
            {
                using (var sw = new StreamWriter(path, false, new UTF8Encoding(false)))
                {
                    var xs = new XmlSerializer(typeof(List<string>));
                    xs.Serialize(sw, list);
                }
            }
            catch (Exception ex)
            {
                SysLog.WriteError(typeof(HistoryManager), ex.ToString(), "Save");
            }
        }

        // 先頭に追加 (既にあれば先頭へ移動)
        public static void Add(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            lock (lockObject)
            {
                // Example: adding B to [A, B, C] gives [B, A, C]; Remove uses case-sensitive
                // equality, so the same path in another case stays as a second entry.
                history.Remove(path);
                history.Insert(0, path);
            }
        }
    }
}
