/*
 * Checks that grouping the books of one series into a box fills in the box's totals, title, author
 * and representative, and that unboxing reverses this. Series builds three books whose file names
 * differ only in the volume number. TestBook exposes the protected InitBox, so each test turns a
 * fresh TestBook into the box over that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CatalogViewer;
using Common;
using Xunit;

namespace NorreVo.Tests
{
    public class BoxingTests
    {
        // protected な InitBox を呼ぶための派生クラス
        private class TestBook : BookFileInfo
        {
            public void MakeBox(List<BookFileInfo> books, SortMode sortmode)
            {
                // The box is always built with the Series rule; only the sort mode varies between
                // tests.
                InitBox(new BookManager(), 1, books, BoxingRule.Series, sortmode);
            }
        }

        private static List<BookFileInfo> Series()
        {
            var books = new List<BookFileInfo>();
            // Added days 1, 3 and 2 make the second book, id1, the newest, so the newest book is
            // not the first one in list order.
            int[] days = { 1, 3, 2 };
            for (int i = 0; i < 3; i++)
            {
                var book = new BookFileInfo();
                book.SetUri(new Uri("/books/[作者] シリーズ 0" + (i + 1) + ".zip"), true);
                book.DBEntry = new BookDBEntry { ID = "id" + i, AddedDate = new DateTime(2020, 1, days[i]), Boxing = true };
                books.Add(book);
            }
            return books;
        }

        [Fact]
        public void BoxCountsAndFirstRepresentative()
        {
            var books = Series();
            var box = new TestBook();
            box.MakeBox(books, SortMode.Normal);
            // With three members the box reports 3 total pages and the newest member date, Jan 3,
            // rather than the first member's Jan 1.
            Assert.Equal(3, box.DBEntry.TotalPages);
            Assert.Equal(new DateTime(2020, 1, 3), box.DBEntry.AddedDate);
            Assert.Equal("シリーズ", box.Title);
            Assert.Equal("作者", box.Author);
            Assert.Equal(books[0].Uri, box.Uri);
            // BoxFraction is position over member count: books[1] is second of three.
            Assert.Equal(Tuple.Create(2, 3), books[1].BoxFraction);
        }

        [Fact]
        public void NewestRepresentativeByAddedDate()
        {
            var books = Series();
            var box = new TestBook();
            box.MakeBox(books, SortMode.AddedDate);
            // Under AddedDate sorting the representative is the newest book, not books[0] as with
            // Normal.
            Assert.Equal("id1", box.DBEntry.ID);
        }

        [Fact]
        public void BoxingHidesMembersOrBox()
        {
            var books = Series();
            var box = new TestBook();
            box.MakeBox(books, SortMode.Normal);
            Assert.False(box.HiddenByBoxing);
            Assert.All(books, b => Assert.True(b.HiddenByBoxing));

            // Calling Boxing(false, ...) on a member, here the last, returns the first member,
            // hides the box and shows every member with its Boxing flag cleared.
            Assert.Same(books[0], books[2].Boxing(false, SortMode.Normal));
            Assert.True(box.HiddenByBoxing);
            Assert.All(books, b => Assert.False(b.HiddenByBoxing || b.DBEntry.Boxing));
        }
    }
}
