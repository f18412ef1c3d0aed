/*
 * Wraps one catalog entry, either a single book or a box grouping other entries, and turns its
 * database record into the strings, brushes and mask bits that a list view binds to and filters
 * on. Update works out reading-state bits and the overlay message for a single book. UpdateBox
 * runs after the base class rebuilds a box and summarises the box's children instead.
 * ApplyRatingView and ApplyLabelView serve both paths, but only the single-book path lets them
 * rewrite MaskBits. ChangeLabel and ChangeRating push an edit down through a box to each child and
 * rebuild the box's bits as the union of theirs; within this class only Image, LabelBrush and
 * Rating raise PropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;

using NorreVo.Properties;
using Common;

namespace CatalogViewer
{
    public class CatalogItem : BookFileInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Position of the item, returned unchanged as SortKey_Normal.
        /// </summary>
        public int      Index                           = 0;
        /// <summary>
        /// Read by Update to show the new-item message for unopened books, and by UpdateBox to
        /// count unopened new children.
        /// </summary>
        public bool     isNewItem                       = false;

        public bool     isFolder                        = false;

        public bool     SourceEnabled;
        public ThumbSize
                        LoadedSize;
        public bool     HasError;

        public double   Opacity                         { get; set; }
        private ImageSource _Image;
        /// <summary>
        /// Assigning null here from UpdateBox clears the bound thumbnail, and the change
        /// notification makes the view drop it.
        /// </summary>
        public ImageSource Image
        {
            get
            {
                return _Image;
            }

            set
            {
                _Image = value;
                OnPropertyChanged("Image");
            }
        }

        public string   Message                         { get; set; }
        public string   Rating                          { get; set; }

        public Visibility
                        MessageVisible                  { get; set; }

        public Visibility
                        RatingVisible                   { get; set; }

        public Visibility
                        InBoxVisible
        {
            get
            {
                return IsBox ? Visibility.Visible : Visibility.Collapsed; 
            }
        }

        public Brush    LabelBrush                      { get; set; }

        /// <summary>
        /// Worked out from MaskBits on every read; GetStatusString decides which bit wins when
        /// several are set.
        /// </summary>
        public string   Status
        {
            get
            {
                return GetStatusString();
            }
        }

        public int      InBoxCount
        {
            get
            {
                return IsBox ? BoxContents.Count : 0;
            }
        }

        public int      SortKey_Normal
        {
            get
            {
                return Index;
            }
        }

        /// <summary>
        /// Ticks give a long that sorts in the same order as the dates.
        /// </summary>
        public long     SortKey_AddedDate
        {
            get
            {
                return DBEntry.AddedDate.Ticks;
            }
        }

        public long     SortKey_ReadedDate
        {
            get
            {
                return DBEntry.LastOpened.Ticks;
            }
        }



        public CatalogItem()
        {
            Opacity = 1.0;
        }

        /// <summary>
        /// UpdateBox runs after InitBox so that the message, stars and label are built from the box
        /// just initialised.
        /// </summary>
        public static CatalogItem CreateBox(BookManager manager, int boxid, List<BookFileInfo> booklist, BoxingRule rule, SortMode sortmode)
        {
            CatalogItem item = new CatalogItem();
            item.InitBox(manager, boxid, booklist, rule, sortmode);

            item.UpdateBox(sortmode);

            return item;
        }

        /// <summary>
        /// Hides the base method so that a newly made box also gets its message, rating and label
        /// views; when boxing is false or the base result is not a CatalogItem, the result is
        /// returned without that step.
        /// </summary>
        public new CatalogItem Boxing(bool boxing, SortMode sortmode)
        {
            CatalogItem item = base.Boxing(boxing, sortmode) as CatalogItem;

            if (boxing && item != null)
                item.UpdateBox(sortmode);

            return item;
        }

        public new void UpdateBox(SortMode sortmode)
        {
            // When the base update reports true, the thumbnail is cleared and SourceEnabled reset
            // so the box's old image is not kept.
            if (base.UpdateBox(sortmode))
            {
                SourceEnabled   = false;

                Image           = null;
            }

            // Counts children that are flagged new and have never been opened, casting each child
            // to CatalogItem.
            int new_count = 0;
            foreach (var item in BoxContents)
            {
                CatalogItem c = item as CatalogItem;

                if(c.isNewItem && c.DBEntry.OpenCount == 0)
                    new_count++;
            }

            // Picks one of four layouts: new count with bookmark, new count alone, bookmark alone,
            // or no message; the in-progress test uses the box's own MaskBits and the bookmark of
            // its own DBEntry.
            if (new_count > 0 && ((MaskBits & MaskBit.Read_Middle) != 0))
            {
                Message = string.Format(" 新着{0} 途中{1} ", new_count, DBEntry.Bookmark);
                MessageVisible = Visibility.Visible;
            }
            else if (new_count > 0)
            {
                Message = string.Format(" 新着{0} ", new_count);
                MessageVisible = Visibility.Visible;
            }
            else if ((MaskBits & MaskBit.Read_Middle) != 0)
            {
                Message = string.Format(" 途中{0} ", DBEntry.Bookmark);
                MessageVisible = Visibility.Visible;
            }
            else
                MessageVisible = Visibility.Collapsed;

            // False keeps the box's MaskBits as they are; only the displayed stars and label brush
            // are refreshed from the box's own DBEntry.
            ApplyRatingView(false);
            ApplyLabelView(false);
        }

        public void Update()
        {
            // Boxes are handled by UpdateBox; this method only classifies single books.
            if (IsBox)
            {
                return;
            }

            // Bits are rebuilt from scratch, each branch below adds exactly one reading-state bit,
            // and the rating and label bits are added at the end.
            MaskBits = 0;
            // A negative page count is tested before open state, so it wins even for unopened
            // files.
            if (DBEntry.TotalPages < 0)
            {
                MaskBits |= MaskBit.Read_Omitted;
                Message = " " + Resources.NoValidPages + " ";
                MessageVisible = Visibility.Visible;
            }
            else if (DBEntry.OpenCount == 0)
            {
                MaskBits |= MaskBit.Read_NotYet;
                if (isNewItem)
                {
                    Message = " " + Resources.NewItem + " ";
                    MessageVisible = Visibility.Visible;
                }
                else
                    MessageVisible = Visibility.Collapsed;
            }
            else if (DBEntry.Bookmark + 2 < DBEntry.TotalPages && DBEntry.TotalPages > 0)
            {
                // In progress only while the bookmark is more than two pages from the end: with
                // TotalPages 10, bookmark 7 gives 9 < 10 and shows 8/10 (the bookmark is
                // zero-based, hence +1), while bookmark 8 gives 10 < 10 and falls through to
                // complete.
                Message = string.Format(" {0}/{1} ", DBEntry.Bookmark + 1, DBEntry.TotalPages);
                MessageVisible = Visibility.Visible;
                MaskBits |= MaskBit.Read_Middle;
            }
            else if (DBEntry.TotalPages > 0)
            {
                // Reached when the bookmark is within the last two pages, so the book counts as
                // finished and shows no message.
                MessageVisible = Visibility.Collapsed;
                MaskBits |= MaskBit.Read_Complete;
            }
            else
            {
                // Only an opened book with exactly zero pages ends up here.
                MaskBits |= MaskBit.Read_Omitted;
                Message = " " + Resources.BrokenFile + " ";
                MessageVisible = Visibility.Visible;
            }

            ApplyRatingView(true);
            ApplyLabelView(true);
        }

        private void ApplyRatingView(bool apply_maskbit)
        {
            // Ratings 0 to 5 show that many stars and set one bit by shifting Rating_0, e.g.
            // rating 3 gives three stars and Rating_0 << 3; a value outside that range hides the
            // stars and falls back to Rating_0.
            if (DBEntry.Rating <= 5 && DBEntry.Rating >= 0)
            {
                Rating = "";
                for (int i = 0; i < DBEntry.Rating; i++)
                {
                    Rating += "★";
                }
                RatingVisible = Visibility.Visible;

                if (apply_maskbit)
                {
                    // Clearing Rating_Bits first leaves a single rating bit however often this
                    // runs.
                    MaskBits &= ~MaskBit.Rating_Bits;
                    MaskBits |= (MaskBit)((int)MaskBit.Rating_0 << DBEntry.Rating);
                }
            }
            else
            {
                RatingVisible = Visibility.Collapsed;

                if (apply_maskbit)
                {
                    MaskBits &= ~MaskBit.Rating_Bits;
                    MaskBits |= MaskBit.Rating_0;
                }
            }
        }

        private void ApplyLabelView(bool apply_maskbit)
        {
            // Labels index UiResource.LabelBrushes from 1: label 2 uses brush index 1 and bit
            // Label_0 << 2, while zero, negative or too-large labels get no brush and Label_Non.
            if (DBEntry.Label > 0 && DBEntry.Label <= UiResource.LabelBrushes.Count)
            {
                LabelBrush = UiResource.LabelBrushes[DBEntry.Label - 1];

                if (apply_maskbit)
                {
                    MaskBits &= ~MaskBit.Label_Bits;
                    MaskBits |= (MaskBit)((int)MaskBit.Label_0 << DBEntry.Label);
                }
            }
            else
            {
                LabelBrush = null;

                if (apply_maskbit)
                {
                    MaskBits &= ~MaskBit.Label_Bits;
                    MaskBits |= MaskBit.Label_Non;
                }
            }
        }

        /// <summary>
        /// Builds a fixed-width 17-digit string (4+2+2+2+2+2+3), so such strings sort in the same
        /// order as the times.
        /// </summary>
        private string GetTimeString(DateTime dt)
        {
            return
                    dt.Year.ToString("0000")
                +   dt.Month.ToString("00")
                +   dt.Day.ToString("00")
                +   dt.Hour.ToString("00")
                +   dt.Minute.ToString("00")
                +   dt.Second.ToString("00")
                +   dt.Millisecond.ToString("000")
                ;
        }

        private string GetStatusString()
        {
            // Checked in a fixed order, so when several reading bits are set, as on a box whose
            // bits are a union, the first match wins; null when none is set.
            if ((MaskBits & MaskBit.Read_NotYet) != 0)
                return Resources.StateUnread;
            if ((MaskBits & MaskBit.Read_Middle) != 0)
                return Resources.StateReading;
            if ((MaskBits & MaskBit.Read_Complete) != 0)
                return Resources.StateFinish;
            if ((MaskBits & MaskBit.Read_Omitted) != 0)
                return Resources.StateNA;

            return null;
        }

        internal void ChangeLabel(int label)
        {
            // A single book stores the label and rebuilds its own label bits.
            if (!IsBox)
            {
                DBEntry.Label = label;
                ApplyLabelView(true);
                OnPropertyChanged("LabelBrush");
                return;
            }

            // The box's own entry keeps the label too, so ApplyLabelView below takes its brush
            // from it.
            DBEntry.Label = label;

            foreach (BookFileInfo item in BoxContents)
            {
                (item as CatalogItem).ChangeLabel(label);
            }

            // Box bits become the OR of all child bits, computed after the children have updated
            // theirs; a box with mixed children therefore matches each of their filters.
            MaskBits = 0;
            foreach (BookFileInfo item in BoxContents)
            {
                MaskBits |= item.MaskBits;
            }

            // False keeps the union just computed instead of replacing the box's label bits with a
            // single one.
            ApplyLabelView(false);
            OnPropertyChanged("LabelBrush");
        }

        internal void ChangeRating(int rate)
        {
            if(!IsBox)
            {
                DBEntry.Rating = rate;
                ApplyRatingView(true);
                OnPropertyChanged("Rating");
                return;
            }

            // Same flow as ChangeLabel: own entry first, then each child, then the union of child
            // bits and a display-only refresh.
            DBEntry.Rating = rate;

            foreach (BookFileInfo item in BoxContents)
            {
                (item as CatalogItem).ChangeRating(rate);
            }

            MaskBits = 0;
            foreach (BookFileInfo item in BoxContents)
            {
                MaskBits |= item.MaskBits;
            }

            ApplyRatingView(false);
            OnPropertyChanged("Rating");
        }

        /// <summary>
        /// Multi-line diagnostic dump; MaskBits is printed as eight hex digits, and keywords are
        /// joined with semicolons when present.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            str += "--- Item Info ---";
            str += "\nIndex\t\t" + Index;
            str += "\nisNewItem\t" + isNewItem;
            str += "\n\n--- BookFile Info ---";
            str += "\nUri\t\t" + Uri;
            str += "\nAuthor\t\t" + Author;
            str += "\nTitle\t\t" + Title;
            str += "\nSeries\t\t" + Series;
            str += "\nVolume\t\t" + Volume;
            str += "\nIssueDate\t" + IssueDate;
            if (Keywords != null)
            {
                str += "\nKeywords\t";
                foreach (string keyword in Keywords)
                {
                    str += keyword + "; ";
                }
            }
            str += "\n\n--- Filter Info ---";
            str += "\nFolderIndex\t" + FolderIndex;
            str += "\nAuthorIndex\t" + AuthorIndex;
            str += "\nMaskBits\t\t" + ((uint)MaskBits).ToString("X8");

            str += "\n\n--- DB Info ---\n";
            str += DBEntry.ToString();
            return str;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local avoids a null call if the last subscriber detaches
            // between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
