/*
 * Derives book metadata from file names and builds the lists the catalog browses.
 * GetBookInfoByFileName splits a name into author, title and bracketed keywords, ConvertYear2
 * normalizes date-like keywords, and ParseVolume splits a trailing volume number off a title.
 * GetArchiveFileList walks a folder tree for archive files and image folders. The counting helpers
 * turn a book list into sorted author, tag and folder lists. CreateSearchIndex then stores each
 * book's position in the folder and author lists, so those same lists must be the ones later
 * searched with GetSearchIndex.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CatalogViewer;

namespace Common
{
    public static class BookUtility
    {
        // 著者 (タグ) と冊数
        public class AuthorInfo
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        // 括弧の組 (開き, 閉じ)
        private const string OpenBrackets  = "[(【（［〔{｛";
        private const string CloseBrackets = "])】）］〕}｝";

        /// <summary>
        /// Extensions are matched as case-insensitive name suffixes; the RAR ones count only when
        /// supportRar is set.
        /// </summary>
        private static readonly string[] ArchiveExtensions = { ".zip", ".cbz", ".epub" };
        private static readonly string[] RarExtensions     = { ".rar", ".cbr" };
        private static readonly string[] ImageExtensions   = { ".jpg", ".jpeg", ".png" };

        // "[著者] タイトル 03 (2010) [tag]" → 著者 "著者", タイトル "タイトル 03", キーワード "2010", "tag"
        public static void GetBookInfoByFileName(string name, ref string title, ref string author, List<string> keywords)
        {
            // Both outputs are reset first, so an empty or null name yields empty author and title
            // rather than the caller's old values.
            author = "";
            title  = "";
            if (string.IsNullOrEmpty(name))
                return;

            var rest = new StringBuilder(name.Length);
            bool author_found = false;
            int pos = 0;
            while (pos < name.Length)
            {
                char c = name[pos];
                // kind is the bracket's index in OpenBrackets, which picks the matching closer at
                // the same index in CloseBrackets.
                int kind = OpenBrackets.IndexOf(c);
                if (kind < 0)
                {
                    rest.Append(c);
                    pos++;
                    continue;
                }

                // 対応する閉じ括弧を探す (同じ種類の入れ子は数える)
                char close = CloseBrackets[kind];
                // Only the same opening character raises depth, so "[a[b]c]" closes at the last
                // ']' and yields "a[b]c"; a bracket of another kind inside is plain text.
                int depth = 1;
                int end = pos + 1;
                while (end < name.Length)
                {
                    if (name[end] == c)
                        depth++;
                    else if (name[end] == close && --depth == 0)
                        break;
                    end++;
                }
                // Example: "[Author Title" has no closer, so '[' stays in the title and scanning
                // resumes just after it; later brackets are still parsed.
                if (end >= name.Length)
                {
                    // 閉じていない括弧は文字として残す
                    rest.Append(c);
                    pos++;
                    continue;
                }

                string content = name.Substring(pos + 1, end - pos - 1).Trim();
                // Only the first square-bracket group, half or full width, becomes the author,
                // even when empty; later square groups and all other kinds become keywords, and
                // empty ones are dropped.
                if (!author_found && (c == '[' || c == '［'))
                {
                    author = content;
                    author_found = true;
                }
                else if (content.Length > 0 && keywords != null)
                {
                    keywords.Add(content);
                }
                // Each group is replaced by a space so the words on both sides stay apart; the
                // collapse below merges the extra spaces.
                rest.Append(' ');
                pos = end + 1;
            }

            // Runs of two or more whitespace characters become one space, then the ends are
            // trimmed; the example above leaves "タイトル 03".
            title = Regex.Replace(rest.ToString(), @"\s{2,}", " ").Trim();
        }

        // 日付らしいキーワードを "yyyy", "yyyy-mm", "yyyy-mm-dd" にする。日付でなければ null
        public static string ConvertYear2(string keyword)
        {
            if (keyword == null)
                return null;

            // Full-width digits are folded first so "２０１０年" matches the same patterns as "2010年".
            string k = ToHalfWidthDigits(keyword.Trim());
            Match m;

            // Patterns go from year only down to six bare digits; the first match decides, and if
            // FormatDate rejects it the result is null without trying the rest. Example: "2010/3"
            // gives "2010-03", while "2010-13" matches the same pattern but returns null.
            m = Regex.Match(k, @"^(\d{4})年?$");
            if (m.Success)
                return FormatDate(ToInt(m.Groups[1].Value), 0, 0);

            m = Regex.Match(k, @"^(\d{4})[-./年](\d{1,2})月?$");
            if (m.Success)
                return FormatDate(ToInt(m.Groups[1].Value), ToInt(m.Groups[2].Value), 0);

            m = Regex.Match(k, @"^(\d{4})[-./年](\d{1,2})[-./月](\d{1,2})日?$");
            if (m.Success)
                return FormatDate(ToInt(m.Groups[1].Value), ToInt(m.Groups[2].Value), ToInt(m.Groups[3].Value));

            // Eight bare digits read as yyyymmdd: "20100315" gives "2010-03-15".
            m = Regex.Match(k, @"^(\d{4})(\d{2})(\d{2})$");
            if (m.Success)
                return FormatDate(ToInt(m.Groups[1].Value), ToInt(m.Groups[2].Value), ToInt(m.Groups[3].Value));

            // Two-digit year, month and day, with or without separators: "10.03.15" gives
            // "2010-03-15" through ToFullYear.
            m = Regex.Match(k, @"^(\d{2})[-./]?(\d{2})[-./]?(\d{2})$");
            if (m.Success)
                return FormatDate(ToFullYear(ToInt(m.Groups[1].Value)), ToInt(m.Groups[2].Value), ToInt(m.Groups[3].Value));

            return null;
        }

        // 末尾の巻数と、その前のシリーズ名。巻数が無ければ series = title, volume = 0
        public static void ParseVolume(string title, ref string series, ref int volume, bool trim)
        {
            series = title ?? "";
            volume = 0;

            // The lazy series group leaves the longest number to num. The optional prefix accepts
            // "vol", "vol.", "v", "#" or "第", and the lookbehind keeps a "v" that ends a word, so
            // "Dev3" gives series "Dev" and volume 3. At most nine digits are taken, so the value
            // always fits in an int.
            var m = Regex.Match(series,
                @"^(?<series>.*?)(?:(?<![A-Za-z])(?:vol\.?|v)\s*|#\s*|第\s*)?(?<num>[0-9０-９]{1,9})\s*巻?\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // A title that is only a number, such as "第3巻", leaves the series empty, so it is kept
            // whole with volume 0.
            if (m.Success && m.Groups["series"].Value.Trim().Length > 0)
            {
                series = m.Groups["series"].Value;
                volume = ToInt(ToHalfWidthDigits(m.Groups["num"].Value));
            }

            if (trim)
            {
                // Trailing separators left before the number are removed: "Foo - 3" gives series
                // "Foo" rather than "Foo -".
                series = series.Trim().TrimEnd(' ', '　', '-', '_', '・', '－', '＿', '~', '～', ':', '：', ',', '、', '.').Trim();
            }
        }

        // root 以下の書庫ファイルと、画像を直接持つフォルダ (仮想書庫)
        public static List<FileInfoCache> GetArchiveFileList(Uri root, bool recursive, bool supportRar, bool supportVirtualArchive)
        {
            var list = new List<FileInfoCache>();
            // An explicit stack walks the tree depth first without recursion; root must be a file
            // URI, since only its LocalPath is used.
            var stack = new Stack<DirectoryInfo>();
            stack.Push(new DirectoryInfo(root.LocalPath));

            while (stack.Count > 0)
            {
                var dir = stack.Pop();
                FileInfo[] files;
                DirectoryInfo[] subdirs;
                try
                {
                    files   = dir.GetFiles();
                    // With recursive false no subfolders are read, so only root itself is scanned.
                    subdirs = recursive ? dir.GetDirectories() : new DirectoryInfo[0];
                }
                catch (Exception ex)
                {
                    // 読めないフォルダは飛ばす
                    SysLog.WriteError(typeof(BookUtility), dir.FullName + " : " + ex.Message, "GetArchiveFileList");
                    continue;
                }

                // Sorting makes the archives of one folder come out in name order, whatever order
                // the file system returns.
                Array.Sort(files, (a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

                long image_size = 0;
                bool has_image = false;
                foreach (var file in files)
                {
                    if (HasExtension(file.Name, ArchiveExtensions) || (supportRar && HasExtension(file.Name, RarExtensions)))
                    {
                        var item = new FileInfoCache();
                        item.Uri          = new Uri(file.FullName);
                        item.IsDir        = false;
                        item.FileSize     = file.Length;
                        item.LastModified = file.LastWriteTime;
                        item.CreationTime = file.CreationTime;
                        list.Add(item);
                    }
                    else if (HasExtension(file.Name, ImageExtensions))
                    {
                        has_image = true;
                        image_size += file.Length;
                    }
                }

                // A folder holding .jpg, .jpeg or .png files directly becomes one directory entry
                // whose size is the sum of those images; it is listed after that folder's archive
                // files.
                if (supportVirtualArchive && has_image)
                {
                    var item = new FileInfoCache();
                    item.Uri          = new Uri(dir.FullName);
                    item.IsDir        = true;
                    item.FileSize     = image_size;
                    item.LastModified = dir.LastWriteTime;
                    item.CreationTime = dir.CreationTime;
                    list.Add(item);
                }

                // 名前順に処理されるように逆順で積む (リンクは辿らない)
                Array.Sort(subdirs, (a, b) => string.Compare(b.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                foreach (var sub in subdirs)
                {
                    if ((sub.Attributes & FileAttributes.ReparsePoint) == 0)
                        stack.Push(sub);
                }
            }
            return list;
        }

        // 著者ごとの冊数 (名前順)
        public static List<AuthorInfo> GetAuthorInfoList(List<BookFileInfo> books)
        {
            // Books with no author are counted under the empty name.
            return CountNames(books.Select(b => new[] { b.Author ?? "" }));
        }

        // キーワードごとの冊数 (名前順)
        public static List<AuthorInfo> GetTagList(List<BookFileInfo> books)
        {
            // Distinct makes a keyword repeated within one book count that book once.
            return CountNames(books.Select(b => b.Keywords == null ? new string[0] : b.Keywords.Distinct().ToArray()));
        }

        // 本のあるフォルダ (重複なし, 名前順)
        public static List<string> GetFolderList(List<BookFileInfo> books)
        {
            // The set compares paths case-sensitively while the sort ignores case, so paths
            // differing only in case stay as separate entries.
            var set = new HashSet<string>();
            foreach (var book in books)
            {
                string folder = GetFolderPath(book);
                if (folder != null)
                    set.Add(folder);
            }
            var list = set.ToList();
            list.Sort(StringComparer.OrdinalIgnoreCase);
            return list;
        }

        // 本ごとにフォルダと著者の番号を付ける
        public static void CreateSearchIndex(IEnumerable<BookFileInfo> books, List<string> folders, List<AuthorInfo> authors)
        {
            var folder_index = new Dictionary<string, int>();
            // Filling from the end means that for a name listed twice the lower index overwrites
            // the higher, matching what GetSearchIndex finds from start 0.
            for (int i = folders.Count - 1; i >= 0; i--)
                folder_index[folders[i]] = i;

            var author_index = new Dictionary<string, int>();
            for (int i = authors.Count - 1; i >= 0; i--)
                author_index[authors[i].Name ?? ""] = i;

            foreach (var book in books)
            {
                int index;
                string folder = GetFolderPath(book);
                // -1 marks a book whose folder or author is not in the given lists, or whose Uri
                // is null.
                book.FolderIndex = (folder != null && folder_index.TryGetValue(folder, out index)) ? index : -1;
                book.AuthorIndex = author_index.TryGetValue(book.Author ?? "", out index) ? index : -1;
            }
        }

        // start 以降で name のある位置。無ければ -1
        public static int GetSearchIndex(List<string> list, string name, int start)
        {
            if (list == null || name == null)
                return -1;
            // A negative start is treated as 0 and a start past the end returns -1; the comparison
            // is exact and case-sensitive.
            for (int i = Math.Max(start, 0); i < list.Count; i++)
            {
                if (list[i] == name)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Same search over author names; an entry with a null Name never equals the non-null name
        /// searched for.
        /// </summary>
        public static int GetSearchIndex(List<AuthorInfo> list, string name, int start)
        {
            if (list == null || name == null)
                return -1;
            for (int i = Math.Max(start, 0); i < list.Count; i++)
            {
                if (list[i].Name == name)
                    return i;
            }
            return -1;
        }

        private static List<AuthorInfo> CountNames(IEnumerable<string[]> names_of_books)
        {
            var counts = new Dictionary<string, int>();
            foreach (var names in names_of_books)
            {
                foreach (var name in names)
                {
                    int count;
                    // TryGetValue leaves count at 0 for a new name, so the first occurrence stores
                    // 1.
                    counts.TryGetValue(name, out count);
                    counts[name] = count + 1;
                }
            }
            var list = counts.Select(p => new AuthorInfo { Name = p.Key, Count = p.Value }).ToList();
            // Ordered by the current culture's rules, unlike the ordinal, case-ignoring folder
            // sort.
            list.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCulture));
            return list;
        }

        private static string GetFolderPath(BookFileInfo book)
        {
            if (book.Uri == null)
                return null;
            // Gives the folder that contains the book's local path: the archive's folder, or the
            // parent of a virtual-archive folder.
            return Path.GetDirectoryName(book.Uri.LocalPath);
        }

        private static bool HasExtension(string name, string[] extensions)
        {
            foreach (var ext in extensions)
            {
                // Suffix match, so ".jpeg" and ".JPG" both count; a name equal to the extension
                // alone also matches.
                if (name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private static string ToHalfWidthDigits(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c >= '０' && c <= '９')
                    sb.Append((char)('0' + (c - '０')));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private static int ToInt(string s)
        {
            int value;
            // NumberStyles.None allows only digits, so a sign, spaces or a value past int.MaxValue
            // all give 0.
            return int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        // 2桁の年: 50 未満は 2000 年代
        private static int ToFullYear(int yy)
        {
            // Example: 49 becomes 2049 and 50 becomes 1950.
            return yy < 50 ? 2000 + yy : 1900 + yy;
        }

        // 年月日を検査して書式化する (month, day が 0 なら省略)
        private static string FormatDate(int year, int month, int day)
        {
            // A year outside 1900 to 2099 gives null; a month or day of 0 means the caller had
            // none and it is left out.
            if (year < 1900 || year > 2099)
                return null;
            if (month == 0)
                return year.ToString("0000", CultureInfo.InvariantCulture);
            if (month < 1 || month > 12)
                return null;
            if (day == 0)
                return year.ToString("0000", CultureInfo.InvariantCulture) + "-" + month.ToString("00", CultureInfo.InvariantCulture);
            // DaysInMonth handles leap years, so 2012-02-29 passes and 2011-02-29 gives null.
            if (day < 1 || day > DateTime.DaysInMonth(year, month))
                return null;
            return year.ToString("0000", CultureInfo.InvariantCulture) + "-" + month.ToString("00", CultureInfo.InvariantCulture) + "-" + day.ToString("00", CultureInfo.InvariantCulture);
        }
    }
}
