/*
 * Holds one catalog entry built from a file or folder URI, and the boxing scheme in which one
 * entry acts as a box that groups other entries. SetUri parses the path into author, title,
 * keywords, issue date, series and volume through BookUtility. InitBox turns an instance into a
 * box that lists its members, while each member points back to the box through BelongBox.
 * UpdateBox fills the box's own DBEntry and flags from its members and picks a representative
 * member. Boxing then decides whether the box or its members are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CatalogViewer {
    public class BookFileInfo {
        /// <summary>
        /// Three independent flag groups, each in its own byte: label in bits 0–7, read state in
        /// bits 8–15, rating in bits 16–23. BookManager's filter requires every group to keep at
        /// least one bit, so an entry normally carries one flag from each group. Label_Non and
        /// Label_0 have the same value.
        /// </summary>
        [Flags]
        public enum MaskBit {
            // Label
            Label_Bits = 0xff,
            Label_Non = 1 << 0,
            Label_0   = 1 << 0, // rgbcym
            Label_1   = 1 << 1,
            Label_2   = 1 << 2,
            Label_3   = 1 << 3,
            Label_4   = 1 << 4,
            Label_5   = 1 << 5,
            Label_6   = 1 << 6,
            Label_7   = 1 << 7, // White == None
            // Read
            Read_Bits     = 0xff00,
            Read_NotYet   = 1 << 8,
            Read_Middle   = 1 << 9,
            Read_Complete = 1 << 10,
            Read_Omitted  = 1 << 11,
            // Star
            Rating_Bits = 0xff0000,
            Rating_0    = 1 << 16,
            Rating_1    = 1 << 17,
            Rating_2    = 1 << 18,
            Rating_3    = 1 << 19,
            Rating_4    = 1 << 20,
            Rating_5    = 1 << 21,
            FullBits    = 0xffffff
        }

        /// <summary>
        /// Read in SetUri to decide whether the parent folder name is parsed together with the file
        /// name.
        /// </summary>
        public enum BookNameRule {
            FileName,
            FolderFileName,
        }

        /// <summary>
        /// Chooses how BookManager.Init groups entries into boxes and how InitBox builds the box's
        /// author and title.
        /// </summary>
        public enum BoxingRule {
            Series,
            Author,
            Folder,
        }

        // Uri = Folder + FileName
        public Uri Uri { get; private set; }
        // Folder\FileName
        public string FileName { get; private set; }
        // 著者
        public string Author { get; private set; }
        // タイトル
        public string Title { get; private set; }
        // 巻数の分離した残り
        public string Series { get; private set; }
        // 巻数の数値
        public int Volume { get; private set; }
        // 発売日
        public string IssueDate { get; private set; }
        // その他キーワード
        public List<string> Keywords { get; private set; }

        // 早く
        public int FolderIndex;
        /// <summary>
        /// BookManager compares this with its author filter index, and Author boxing groups entries
        /// whose values are adjacent and equal.
        /// </summary>
        public int AuthorIndex;

        // データベース
        public Common.BookDBEntry DBEntry { get; set; }

        // フラグ
        public MaskBit MaskBits;

        // 所属している本棚のID
        public int BoxID { get; private set; }

        // ボックスか
        public bool IsBox { get; private set; }
        // ボックスに入っているか
        public bool IsBoxMember { get { return BelongBox != null; } }
        /// <summary>
        /// Gives the 1-based position within the box and the box size; the third of five members
        /// gives (3, 5). It throws NullReferenceException when the entry is in no box.
        /// </summary>
        public Tuple<int,int> BoxFraction {
            get {
                return new Tuple<int, int>(BelongBox.BoxContents.IndexOf(this)+1, BelongBox.BoxContents.Count);
            }
        }

        // ボックスに含まれている
        internal List<BookFileInfo> BoxContents { get; private set; }

        // 所属しているボックス
        protected BookFileInfo BelongBox { get; private set; }

        // ボックス化されて非表示
        public bool HiddenByBoxing { get; private set; }

        /// <summary>
        /// With FolderFileName, the folder name and the file name are each parsed, and both add to
        /// one shared keyword list. The folder's author wins, and the file's author then becomes a
        /// keyword. Titles are joined: folder title "A" and file title "B" give "A/B". IssueDate
        /// comes from the first keyword that ConvertYear2 accepts, and Series and Volume are split
        /// from the final Title.
        /// </summary>
        public void SetUri(Uri arg_uri, bool is_file) {
            Uri         = arg_uri;

            var keywords = new List<string>();
            if (Common.Config.v.BookNameRule == BookNameRule.FolderFileName) {
                string fold_path = GetFolderName();
                string file_path = GetFileName(is_file);

                // フォルダ/ファイル.拡張子
                FileName = fold_path + "\\" + file_path;
                
                string author = "";
                string author_ren = "";
                string title = "";
                string title_ren = "";

                Common.BookUtility.GetBookInfoByFileName(fold_path, ref title, ref author, keywords);
                Common.BookUtility.GetBookInfoByFileName(file_path, ref title_ren, ref author_ren, keywords);

                // The folder author takes precedence; the file author is only used when the folder
                // gives none.
                if (author.Length > 0) {
                    Author = author;
                    if (author_ren.Length > 0) {
                        keywords.Add(author_ren);
                    }
                } else {
                    Author = author_ren;
                }
                if (title.Length > 0 && title_ren.Length > 0) {
                    Title = title + "/" + title_ren;
                } else if (title.Length > 0) {
                    Title = title;
                } else {
                    Title = title_ren;
                }

                this.Keywords = keywords;
            } else {
                FileName = GetFileName(is_file);
                
                string author = "";
                string title = "";

                Common.BookUtility.GetBookInfoByFileName(FileName, ref title, ref author, keywords);

                Author   = author ;
                Title    = title  ;
                this.Keywords = keywords;
            }
            
            // If no keyword converts to a date, IssueDate keeps whatever value it had.
            foreach (var k in keywords) {
                string date = Common.BookUtility.ConvertYear2(k);
                if (date != null) {
                    IssueDate = date;
                    break;
                }
            }
            string series = "";
            int volume = 0;
            // The false flag differs from the true that InitBox passes when it names a Series box.
            Common.BookUtility.ParseVolume(Title, ref series, ref volume, false);
            Series = series;
            Volume = volume;
		}

        /// <summary>
        /// Only files lose their extension; a folder keeps its whole last segment, so a dot in a
        /// folder name is not cut.
        /// </summary>
        virtual protected string GetFileName(bool isFile) { if(isFile){return System.IO.Path.GetFileNameWithoutExtension(Uri.LocalPath);}else{return System.IO.Path.GetFileName(Uri.LocalPath);} }
        /// <summary>
        /// Returns the immediate parent directory: C:\books\Foo\bar.zip cuts at the last backslash
        /// to give C:\books\Foo, then returns Foo. This expects backslash separators, and a path
        /// with none throws ArgumentOutOfRangeException.
        /// </summary>
        protected string GetFolderName() {
            string path = Uri.LocalPath;
            string fullname = path.Substring(0, path.LastIndexOf('\\'));
            return fullname.Substring(fullname.LastIndexOf('\\')+1);
        }
        
        // Init後に呼ぶ
        protected void InitBox(BookManager manager, int boxid, List<BookFileInfo> booklist, BoxingRule rule, SortMode sortmode) {
            // booklist must be non-empty, because BoxContents[0] and the Max calls in UpdateBox
            // need a member. The box shares boxid with its members and starts hidden. Members are
            // shown unless every member's DBEntry.Boxing is already true.
            BoxID      = boxid;
            IsBox      = true;
            HiddenByBoxing = true;
            // The list is copied, so the caller can clear and reuse booklist afterwards, as
            // BookManager.Init does with InBoxList.
            BoxContents = new List<BookFileInfo>(booklist.Count);
            foreach(var it in booklist) {
                it.BoxID    = boxid;
                it.BelongBox= this;
                BoxContents.Add(it);
            }
            // The box gets its own entry so that UpdateBox writes the totals there and not into a
            // member's entry.
            DBEntry = new Common.BookDBEntry();
            UpdateBox(sortmode);

            // The box name comes from the first member. Author boxes use only its author, with a
            // fixed fallback when it is empty. Folder boxes parse the folder's last path segment.
            // Series boxes use the series parsed from its title.
            if (rule == BoxingRule.Author) {
                Title  = "";
                Author = BoxContents[0].Author;
                if (Author == "")
                    Author = "不明な著者";
            } else if (rule == BoxingRule.Folder) {
                int foldindex = BoxContents[0].FolderIndex;
                string path = System.IO.Path.GetFileName(manager.FolderList[foldindex]);

                var keyword = new List<string>();
                string author = "";
                string title = "";
                Common.BookUtility.GetBookInfoByFileName(path, ref title, ref author, keyword);
                Author = author;
                Title  = title;
            } else {
                string series = "";
                int volume = 0;
                Common.BookUtility.ParseVolume(BoxContents[0].Title, ref series, ref volume, true);
                Author = BoxContents[0].Author;
                Title  = series;
            }
            // The search-word filter matches against FileName, so a box is found by its author and
            // title.
            FileName = Author + Title;
            
            // DBEntry.Boxing is written back by Boxing, so a box folded in an earlier session
            // comes back folded.
            bool completely_boxing = true;
            foreach (var item in booklist) {
                if (!item.DBEntry.Boxing) {
                    completely_boxing = false;
                    break;
                }
            }
            if (completely_boxing) {
                Boxing(true, sortmode);
            }
        }

        // 入っている本を参照してステータスを更新
        protected bool UpdateBox(SortMode sortmode) {
            // Returns whether the representative member changed. TotalPages holds the member count
            // and Bookmark counts members flagged Read_Middle: five members, two of them in the
            // middle, give 5 and 2. The date, rating and label fields take the highest member
            // value.
            if (!IsBox)
                return false;

            DBEntry.TotalPages = BoxContents.Count;
            DBEntry.Bookmark   = BoxContents.Count(b=>(b.MaskBits & MaskBit.Read_Middle) != 0);
            DBEntry.AddedDate  = BoxContents.Max(b=>b.DBEntry.AddedDate);
            DBEntry.LastOpened = BoxContents.Max(b=>b.DBEntry.LastOpened);
            DBEntry.Rating     = BoxContents.Max(b=>b.DBEntry.Rating);
            DBEntry.Label      = BoxContents.Max(b=>b.DBEntry.Label);

            BookFileInfo img_item;
            if (sortmode == SortMode.ReadedDate) {
                img_item = BoxContents.OrderByDescending(b=>b.DBEntry.LastOpened).First();
            } else if (sortmode == SortMode.AddedDate) {
                img_item = BoxContents.OrderByDescending(b=>b.DBEntry.AddedDate).First();
            } else {
                img_item = BoxContents.First();
            }
            // This is worked out before DBEntry.ID is overwritten; otherwise the comparison would
            // always be equal.
            bool changed      = DBEntry.ID != img_item.DBEntry.ID;
            // The box takes the representative's Uri, ID and indexes, so it displays that member's
            // cover and groups with it.
            Uri               = img_item.Uri;
            DBEntry.ID        = img_item.DBEntry.ID;
            FolderIndex = img_item.FolderIndex;
            AuthorIndex = img_item.AuthorIndex;
            // Reset before the OR, so flags from earlier members do not stay. A box then holds
            // every flag any member has.
            MaskBits          = 0;
            foreach (var item in BoxContents)
                MaskBits |= item.MaskBits;
            
            return changed;
        }

        /// <summary>
        /// Called on a member, it passes the call to that member's box; on an entry in no box it
        /// returns null. The box's hidden state is always the opposite of its members', and members
        /// persist the choice in DBEntry.Boxing. It returns the box when folding, otherwise the
        /// member chosen by the same sort rule as UpdateBox.
        /// </summary>
        public BookFileInfo Boxing(bool boxing, SortMode sortmode) {
            if (!IsBox) {
                if (BelongBox == null)
                    return null;

                return BelongBox.Boxing(boxing, sortmode);
            }

            HiddenByBoxing = !boxing;
            foreach (var item in BoxContents) {
                item.HiddenByBoxing = boxing;
                item.DBEntry.Boxing = boxing;
            }

            if (boxing == true) {
                return this;
            }

            if (BoxContents.Count == 0) {
                return null;
            } else {
                if (sortmode == SortMode.ReadedDate) {
                    return BoxContents.OrderByDescending(b=>b.DBEntry.LastOpened).First();
                } else if (sortmode == SortMode.AddedDate) {
                    return BoxContents.OrderByDescending(b=>b.DBEntry.AddedDate).First();
                } else {
                    return BoxContents.First();
                }
            }
        }
        /// <summary>
        /// Uses the same selection as Boxing without changing visibility; an empty box makes First
        /// throw.
        /// </summary>
        public BookFileInfo GetBoxFirstContent(SortMode sortmode) {
            if (!IsBox) {
                if (BelongBox == null)
                    return null;

                return BelongBox.GetBoxFirstContent(sortmode);
            }
            if (sortmode == SortMode.ReadedDate) {
                return BoxContents.OrderByDescending(b=>b.DBEntry.LastOpened).First();
            } else if (sortmode == SortMode.AddedDate) {
                return BoxContents.OrderByDescending(b=>b.DBEntry.AddedDate).First();
            } else {
                return BoxContents.First();
            }
        }
        /// <summary>
        /// Returns null for an entry that is neither a box nor in one.
        /// </summary>
        public BookFileInfo GetBox() {
            if (IsBox)
                return this;
            return BelongBox;
        }
    }
}
