/*
 * Keeps the book database in memory as a dictionary keyed by local file path, and stores it as an
 * XML list of BookDBEntry in a UTF-8 file without a byte order mark. Load builds a new dictionary
 * from the file and swaps it in under the lock. Save copies the values under the same lock and
 * writes them outside it. GetOrCreate looks up or adds entries while holding that lock. Calling
 * Load discards anything GetOrCreate added before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Common
{
    // 本のデータベース (BookDB.xml)
    public static class BookDB
    {
        // キーはファイルのローカルパス
        private static Dictionary<string, BookDBEntry> entries = new Dictionary<string, BookDBEntry>();
        private static readonly object lockObject = new object();

        public static void Load()
        {
            var dic = new Dictionary<string, BookDBEntry>();
            string path = Config.v.BookDBFilePath;
            try
            {
                // A missing path setting or a missing file is not an error, and the database
                // simply starts empty.
                if (path != null && File.Exists(path))
                {
                    List<BookDBEntry> list;
                    using (var sr = new StreamReader(path, new UTF8Encoding(false)))
                    {
                        var xs = new XmlSerializer(typeof(List<BookDBEntry>));
                        list = (List<BookDBEntry>)xs.Deserialize(sr);
                    }
                    foreach (var entry in list)
                    {
                        // Null items and items without a Path are dropped; when two items share a
                        // Path, the later one in the file wins.
                        if (entry != null && entry.Path != null)
                            dic[entry.Path] = entry;
                    }
                }
            }
            catch (Exception ex)
            {
                SysLog.WriteError(typeof(BookDB), ex.ToString(), "Load");
                // A failed read leaves the database empty rather than half filled; the copy to
                // ".broken" overwrites any older copy, and a failed copy is ignored so Load still
                // finishes.
                dic.Clear();
                // 読めなかったファイルは次の保存で消えないように残す
                try { File.Copy(path, path + ".broken", true); } catch { }
            }

            lock (lockObject)
            {
                // A single reference assignment under the lock, so GetOrCreate and Save see either
                // the old or the new dictionary, never one still being filled.
                entries = dic;
            }
        }

        public static void Save()
        {
            string path = Config.v.BookDBFilePath;
            if (path == null)
                return;

            List<BookDBEntry> list;
            lock (lockObject)
            {
                // The values are copied under the lock so that the slower XML writing below runs
                // without holding it.
                list = new List<BookDBEntry>(entries.Values);
            }

            try
            {
                // テンポラリファイルに保存してから置き換える
                string temp = path + ".temp";
                using (var sw = new StreamWriter(temp, false, new UTF8Encoding(false)))
                {
                    var xs = new XmlSerializer(typeof(List<BookDBEntry>));
                    xs.Serialize(sw, list);
                }
                // The existing file is deleted only after the temp file has been fully written, so
                // a failure during serialization leaves the previous database as it was.
                if (File.Exists(path))
                    File.Delete(path);
                File.Move(temp, path);
            }
            catch (Exception ex)
            {
                SysLog.WriteError(typeof(BookDB), ex.ToString(), "Save");
            }
        }

        // 登録済みならその情報 (サイズと更新日時はスキャン結果で更新)、無ければ新規登録
        public static BookDBEntry GetOrCreate(FileInfoCache f)
        {
            // LocalPath is the same form Load uses as the key (the stored Path), so a rescanned
            // file finds its earlier entry.
            string key = f.Uri.LocalPath;
            lock (lockObject)
            {
                BookDBEntry entry;
                if (entries.TryGetValue(key, out entry))
                {
                    // An existing entry keeps its ID, added date and other fields; only size and
                    // modification time follow the latest scan.
                    entry.FileSize     = f.FileSize;
                    entry.LastModified = f.LastModified;
                    return entry;
                }

                entry = new BookDBEntry();
                entry.Path         = key;
                // Each new entry gets a fresh GUID string as its ID, and AddedDate takes the
                // file's creation time rather than the current time.
                entry.ID           = Guid.NewGuid().ToString();
                entry.AddedDate    = f.CreationTime;
                entry.FileSize     = f.FileSize;
                entry.LastModified = f.LastModified;
                entry.Boxing       = true;
                entries.Add(key, entry);
                return entry;
            }
        }
    }
}
