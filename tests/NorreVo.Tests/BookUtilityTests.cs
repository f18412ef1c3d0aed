/*
 * xUnit tests for BookUtility. They check how file names break into author, title, keywords and
 * volume, and which files, rar archives and image folders the archive listing returns. They also
 * check how author and folder lists become indexes on each book. Each test that touches the disk
 * builds its own folder through TestEnvironment.NewFolder, so the tests do not share files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CatalogViewer;
using Common;
using Xunit;

namespace NorreVo.Tests
{
    public class FileNameTests
    {
        [Fact]
        public void BracketGroupsGiveAuthorTitleAndKeywords()
        {
            string title = null, author = null;
            var keywords = new List<string>();
            // The first bracket group gives the author, and later parenthesized or bracketed
            // groups become keywords in order. What is left, trimmed, is the title, including the
            // "03".
            BookUtility.GetBookInfoByFileName("[著者] タイトル 03 (2010) [tag]", ref title, ref author, keywords);
            Assert.Equal("著者", author);
            Assert.Equal("タイトル 03", title);
            Assert.Equal(new[] { "2010", "tag" }, keywords);
        }

        [Fact]
        public void NoBracketGivesEmptyAuthor()
        {
            string title = null, author = null;
            var keywords = new List<string>();
            BookUtility.GetBookInfoByFileName(" タイトル ", ref title, ref author, keywords);
            // Without a bracket group the author is the empty string, not null, and the
            // surrounding spaces are trimmed from the title.
            Assert.Equal("", author);
            Assert.Equal("タイトル", title);
            Assert.Empty(keywords);
        }

        [Fact]
        public void DateKeywordIsNormalized()
        {
            // Month and day are zero-padded, so "3" and "5" become "03" and "05".
            Assert.Equal("2010-03-05", BookUtility.ConvertYear2("2010.3.5"));
        }

        [Fact]
        public void OtherKeywordIsNoDate()
        {
            Assert.Null(BookUtility.ConvertYear2("tag"));
        }

        [Fact]
        public void AsciiVolumeIsSplitAndSeriesTrimmed()
        {
            string series = null;
            int volume = 0;
            // With the last argument true, " - vol." and the trailing space are cut from the
            // series; the test below passes false and keeps the trailing space.
            BookUtility.ParseVolume("Title - vol.12", ref series, ref volume, true);
            Assert.Equal("Title", series);
            Assert.Equal(12, volume);
        }

        [Fact]
        public void FullWidthVolumeInDaiKan()
        {
            string series = null;
            int volume = 0;
            // Full-width digits inside the 第…巻 form are read as the number 12.
            BookUtility.ParseVolume("タイトル 第１２巻", ref series, ref volume, false);
            Assert.Equal("タイトル ", series);
            Assert.Equal(12, volume);
        }

        [Fact]
        public void NoNumberKeepsTitle()
        {
            string series = null;
            // Starts at 5 to show that volume is reset to 0 when no number is found, while series
            // becomes the whole title.
            int volume = 5;
            BookUtility.ParseVolume("タイトル", ref series, ref volume, false);
            Assert.Equal("タイトル", series);
            Assert.Equal(0, volume);
        }
    }

    public class ArchiveListTests
    {
        /// <summary>
        /// Builds a 10-byte zip, a 20-byte rar, a text file and a nested images folder holding a
        /// 3-byte jpg and a 4-byte png.
        /// </summary>
        private static string MakeShelf()
        {
            string root = TestEnvironment.NewFolder();
            File.WriteAllBytes(Path.Combine(root, "a.zip"), new byte[10]);
            File.WriteAllBytes(Path.Combine(root, "b.rar"), new byte[20]);
            File.WriteAllText(Path.Combine(root, "c.txt"), "text");
            string images = Path.Combine(root, "sub", "images");
            Directory.CreateDirectory(images);
            File.WriteAllBytes(Path.Combine(images, "p1.jpg"), new byte[3]);
            File.WriteAllBytes(Path.Combine(images, "p2.png"), new byte[4]);
            return root;
        }

        [Fact]
        public void ArchivesOnly()
        {
            string root = MakeShelf();
            // With the last two flags off, only the zip is listed: no rar, no text file and no
            // image folder.
            var list = BookUtility.GetArchiveFileList(new Uri(root), true, false, false);
            var item = Assert.Single(list);
            Assert.Equal(Path.Combine(root, "a.zip"), item.Uri.LocalPath);
            Assert.False(item.IsDir);
            Assert.Equal(10, item.FileSize);
        }

        [Fact]
        public void RarAndVirtualArchives()
        {
            string root = MakeShelf();
            var list = BookUtility.GetArchiveFileList(new Uri(root), true, true, true);
            // Turning the last two flags on adds the rar and the image folder. The folder is
            // listed under its own name "images", not its parent "sub".
            Assert.Equal(new[] { "a.zip", "b.rar", "images" }, list.Select(f => Path.GetFileName(f.Uri.LocalPath)).OrderBy(n => n));
            var folder = list.Single(f => f.IsDir);
            // A folder's size is the sum of its images, 3 + 4 = 7 bytes.
            Assert.Equal(7, folder.FileSize);
        }
    }

    public class IndexTests
    {
        private static BookFileInfo Book(string path)
        {
            var book = new BookFileInfo();
            book.SetUri(new Uri(path), true);
            return book;
        }

        [Fact]
        public void AuthorAndFolderListsGiveSearchIndexes()
        {
            string root = TestEnvironment.NewFolder();
            var books = new List<BookFileInfo>
            {
                Book(Path.Combine(root, "B", "[Bob] t1.zip")),
                Book(Path.Combine(root, "A", "[Ann] t2.zip")),
                Book(Path.Combine(root, "A", "[Bob] t3.zip")),
            };

            var authors = BookUtility.GetAuthorInfoList(books);
            var folders = BookUtility.GetFolderList(books);
            BookUtility.CreateSearchIndex(books, folders, authors);

            // Authors are sorted by name, and each count is the number of books: Ann has 1, Bob
            // has 2.
            Assert.Equal(new[] { "Ann", "Bob" }, authors.Select(a => a.Name));
            Assert.Equal(new[] { 1, 2 }, authors.Select(a => a.Count));
            Assert.Equal(new[] { Path.Combine(root, "A"), Path.Combine(root, "B") }, folders);
            // Folders are sorted, so A is 0 and B is 1. Each book's FolderIndex and AuthorIndex
            // point into those sorted lists, which gives 1, 0, 0 and 1, 0, 1.
            Assert.Equal(new[] { 1, 0, 0 }, books.Select(b => b.FolderIndex));
            Assert.Equal(new[] { 1, 0, 1 }, books.Select(b => b.AuthorIndex));
            // GetSearchIndex returns the name's position in the list, or -1 when the name is not
            // there.
            Assert.Equal(1, BookUtility.GetSearchIndex(authors, "Bob", 0));
            Assert.Equal(-1, BookUtility.GetSearchIndex(folders, Path.Combine(root, "C"), 0));
        }
    }
}
