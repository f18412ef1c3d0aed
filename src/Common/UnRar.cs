/*
 * Reads a RAR archive forward only through SharpCompress, one entry at a time. Open creates the
 * reader, and the parameterless Open reopens the last path so reading can start over from the
 * first entry. ReadHeader advances the reader and fills CurrentFile, and ExtractToMemoryStream
 * copies that entry's data. Skip moves on early and stores the result, so the next ReadHeader
 * returns it instead of moving again. Close disposes the reader and clears this shared state.
 */
using System;
using System.IO;
using SharpCompress.Readers;
using SharpCompress.Readers.Rar;

namespace Common
{
    // RAR の読み込み (SharpCompress で先頭から順に読む)
    public class UnRar
    {
        public enum OpenMode
        {
            List,
            Extract,
        }

        // 現在のエントリ
        public class RarFileInfo
        {
            public string FileName { get; set; }
            public bool IsDirectory { get; set; }
        }

        public RarFileInfo CurrentFile { get; private set; }

        private RarReader reader;
        private string lastPath;
        private OpenMode lastMode;
        // Skip で次のエントリへ進んだ結果 (次の ReadHeader が使う)
        private bool skipped;
        /// <summary>
        /// Holds the MoveToNextEntry result from Skip; it is only meaningful while skipped is true.
        /// </summary>
        private bool skippedResult;

        // アーカイブを先頭から読み始める
        public void Open(string path, OpenMode mode)
        {
            Close();
            lastPath = path;
            lastMode = mode;
            reader = RarReader.Open(path, new ReaderOptions());
        }

        // 前回のファイルを開き直す
        public void Open()
        {
            Open(lastPath, lastMode);
        }

        // 次のエントリへ。終わりなら false
        public bool ReadHeader()
        {
            if (reader == null)
                return false;

            bool result;
            // Skip has already moved the reader, so moving again would lose an entry. With entries
            // A and B: ReadHeader gives A, Skip moves to B and stores true, then ReadHeader
            // returns true with B without calling MoveToNextEntry.
            if (skipped)
            {
                result = skippedResult;
                skipped = false;
            }
            else
            {
                result = reader.MoveToNextEntry();
            }

            if (result)
            {
                CurrentFile = new RarFileInfo
                {
                    FileName    = reader.Entry.Key,
                    IsDirectory = reader.Entry.IsDirectory,
                };
            }
            else
            {
                CurrentFile = null;
            }
            return result;
        }

        // 現在のエントリのデータを読み飛ばす
        public void Skip()
        {
            // Allows at most one pending move. A repeated Skip before ReadHeader does nothing, and
            // so does a Skip before the first header or after the end.
            if (reader == null || skipped || CurrentFile == null)
                return;

            skippedResult = reader.MoveToNextEntry();
            skipped = true;
            // Clearing this makes ExtractToMemoryStream return null until ReadHeader runs, so it
            // never reads the next entry's data under the old entry's name.
            CurrentFile = null;
        }

        public void Close()
        {
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
            CurrentFile = null;
            // Drops any pending skip so a reopened archive begins with a real MoveToNextEntry.
            skipped = false;
        }

        // 現在のエントリのデータ (位置は先頭)
        public MemoryStream ExtractToMemoryStream()
        {
            if (reader == null || CurrentFile == null)
                return null;

            var ms = new MemoryStream();
            reader.WriteEntryTo(ms);
            // Rewinds so the caller reads the data from the start.
            ms.Position = 0;
            return ms;
        }
    }
}
