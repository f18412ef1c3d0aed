/*
 * Holds the stored record of one book: its path and ID, file size and times, open count and last
 * open, bookmark, page count, rating, label and the Boxing flag. The ranges noted beside
 * TotalPages, Rating and Label are not checked by these setters. ToString dumps every field as
 * text.
 */
using System;

namespace Common
{
    // 本一冊分のデータベース情報
    public class BookDBEntry
    {
        public string Path { get; set; }
        public string ID { get; set; }
        public DateTime AddedDate { get; set; }
        public long FileSize { get; set; }
        public DateTime LastModified { get; set; }
        public int OpenCount { get; set; }
        public DateTime LastOpened { get; set; }
        public int Bookmark { get; set; }
        // -1 は有効なページなし
        public int TotalPages { get; set; }
        // 0-5
        public int Rating { get; set; }
        // 0 なし, 1..n = ColorLabels の番号+1
        public int Label { get; set; }
        public bool Boxing { get; set; }

        public override string ToString()
        {
            // Each field goes on its own line after a leading newline, so the dump starts with a
            // line break; dates and numbers use the current culture's format.
            return "\nPath: " + Path
                 + "\nID: " + ID
                 + "\nAddedDate: " + AddedDate.ToString()
                 + "\nFileSize: " + FileSize.ToString()
                 + "\nLastModified: " + LastModified.ToString()
                 + "\nOpenCount: " + OpenCount.ToString()
                 + "\nLastOpened: " + LastOpened.ToString()
                 + "\nBookmark: " + Bookmark.ToString()
                 + "\nTotalPages: " + TotalPages.ToString()
                 + "\nRating: " + Rating.ToString()
                 + "\nLabel: " + Label.ToString()
                 + "\nBoxing: " + Boxing.ToString();
        }
    }
}
