/*
 * Opens books given as command-line arguments in the page viewer without a database. SetZipFiles
 * keeps folders and files with a book extension as CatalogItems. Show is meant to follow a true
 * result: it passes the whole list to a PageViewMainWindow, starting with the first book.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CatalogViewer;

namespace PageViewer
{
    // ページビューア単体モード：引数の本やフォルダーをビューアで開く（DB なし）
    public class PageViewOnlyModeHost
    {
        private static readonly string[] BookExtensions = { ".zip", ".cbz", ".epub", ".rar", ".cbr" };

        private readonly List<CatalogItem> books = new List<CatalogItem>();

        // 開ける引数（zip/cbz/epub/rar/cbr ファイルとフォルダー）だけを本にする。ひとつもなければ false
        public bool SetZipFiles(string[] args)
        {
            books.Clear();
            foreach (var arg in args)
            {
                // Resolves relative arguments against the current directory, so the Uri built
                // below gets an absolute path.
                string path = Path.GetFullPath(arg);
                bool isDir = Directory.Exists(path);
                if (!isDir && !(File.Exists(path) && IsBookFile(path)))
                {
                    continue;
                }
                var item = new CatalogItem();
                // The second argument is true for files and false for folders.
                item.SetUri(new Uri(path), !isDir);
                books.Add(item);
            }
            return books.Count > 0;
        }

        // 最初の本を開く。ほかの本は次の本になる
        public void Show()
        {
            var window = new PageViewMainWindow();
            window.Open(books, 0, 0);
            window.Show();
        }

        private static bool IsBookFile(string path)
        {
            string ext = Path.GetExtension(path);
            // The comparison ignores case, so "Book.CBZ" matches ".cbz". A path with no extension
            // yields "" and matches nothing.
            return Array.Exists(BookExtensions, e => string.Equals(e, ext, StringComparison.OrdinalIgnoreCase));
        }
    }
}
