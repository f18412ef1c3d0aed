/*
 * Builds and filters the catalog of one shelf. Init takes the file list from a per-shelf XML cache
 * or from a fresh scan, creates one CatalogItem per entry, and builds the author, folder and tag
 * lists plus a search index. It then sorts items by author, series and volume and appends box
 * items according to the boxing rule. FilterProc is installed as the WPF FilterEventHandler and
 * decides per item whether it is shown and at what opacity, from FilterMode, the selected box,
 * FilterMaskBits and FilterSearchWord. Init and Dispose are serialized by one mutex, and Init
 * reports failure through ErrorOccurred and ErrorMes instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Data;

namespace CatalogViewer {
    public class BookManager : IDisposable {
        /// <summary>
        /// Reset at the start of every Init; callers check it and ErrorMes after Init returns.
        /// </summary>
        public bool ErrorOccurred = false;
        public string ErrorMes;

        // Tag
        public List<Common.BookUtility.AuthorInfo> TagList;
        
        //
        // Filter
        //
        public enum FilterModes {
            None,
            Folder,
            Author,
            Box,
            Tag,
        };
        /// <summary>
        /// FailWord means folder, author and flags passed and only the search word missed.
        /// Depending on mode, FilterProc hides such an item or shows it at opacity 0.3.
        /// </summary>
        enum FilterRes {
            Pass,
            Fail,
            FailWord,
        };

        // 検索ワード
        public string FilterSearchWord = "";

        // 表記フィルタ
        private int FilterBoxID = -1;
        /// <summary>
        /// Bits set here are removed from an item's flags before the test, so a set bit excludes
        /// that flag value. Item Label_2|Read_Complete|Rating_3 with Read_Complete set here leaves
        /// no read bit and fails.
        /// </summary>
        public BookFileInfo.MaskBit FilterMaskBits;

        // その他のフィルタ
        private int FilterAuthorIndex = -1;
        /// <summary>
        /// Write-only: the name is turned into an index once, and BookFilterProc compares that
        /// index with item.AuthorIndex in Author mode.
        /// </summary>
        public string FilterAuthor {
            set { FilterAuthorIndex = Common.BookUtility.GetSearchIndex(AuthorInfoList, value, 0); }
        }
        private int FilterFolderIndex = -1;
        public string FilterFolder {
            set { FilterFolderIndex = Common.BookUtility.GetSearchIndex(FolderList, value, 0); }
        }

        /// <summary>
        /// Only the BoxID is stored, and the getter looks the box up again in AllFileList, so it
        /// returns the current instance after Init rebuilds the list, or null for -1.
        /// </summary>
        public BookFileInfo FilterBox {
            get { return FindBox(FilterBoxID); }
            set { FilterBoxID = (value == null ? -1 : value.BoxID); }
        }
        
        // ファイルリスト 絞り込み用
        public List<CatalogItem> AllFileList = new List<CatalogItem>();

        // 著者
        public List<Common.BookUtility.AuthorInfo> AuthorInfoList = new List<Common.BookUtility.AuthorInfo>();

        // フォルダ一覧
        public List<string> FolderList = new List<string>();

        /// <summary>
        /// Held for the whole of Init and taken again in Dispose, so disposal waits for a running
        /// Init before the mutex is closed.
        /// </summary>
        private Mutex mutex = new Mutex();

        public FilterModes FilterMode;

        /// <summary>
        /// Assigned in Init and bound to FilterProc, so it is null until Init has run.
        /// </summary>
        public FilterEventHandler FilterEventHandler;

        /// <summary>
        /// Waiting and releasing before Close means the mutex is not closed while Init is still
        /// inside it.
        /// </summary>
        virtual protected void Dispose(bool disposing) {
            if(disposing) {
                mutex.WaitOne();
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Steps run in a fixed order. Load or scan, create items and their DB entries, build the
        /// author, folder and tag lists and the search index, sort, then box. The box step reads
        /// the Author, Series, AuthorIndex and FolderIndex of items already in sorted order. Any
        /// exception is caught and stored, and the mutex is released in finally.
        /// </summary>
        public void Init(Uri root_path, bool use_cache, DateTime UpdatedDate, Guid shelfGuid, SortMode sortmode, BookFileInfo.BoxingRule rule, bool support_va) {
            try{
            mutex.WaitOne();
            ErrorOccurred = false;
            
            FilterEventHandler = this.FilterProc;

            //
            // 取得
            //

            List<Common.FileInfoCache> file_list = null;
            // The cache may have been written under other settings, so rar/cbr archives and
            // directory entries are removed again when they are not supported now.
            if (use_cache) {
                file_list = LoadShelfCache(shelfGuid);
                if(file_list != null) {
                    if(!Common.Config.nv.SupportRar) {
                        var new_list = new List<Common.FileInfoCache>(file_list.Count);
                        foreach(var it in file_list.Where(u=>{return (!u.Uri.LocalPath.EndsWith(".rar", StringComparison.OrdinalIgnoreCase))
                                                                 && (!u.Uri.LocalPath.EndsWith(".cbr", StringComparison.OrdinalIgnoreCase));})) {
                            new_list.Add(it);
                        }
                        file_list = new_list;
                    }
                    if(!support_va) {
                        var new_list = new List<Common.FileInfoCache>(file_list.Count);
                        foreach(var it in file_list.Where(u=>{return !u.IsDir;})) {
                            new_list.Add(it);
                        }
                        file_list = new_list;
                    }
                }
            }
            // A missing, unreadable or empty cache yields null, which causes a rescan and a new
            // cache.
            if (file_list == null) {
                file_list = Common.BookUtility.GetArchiveFileList(root_path, true, Common.Config.nv.SupportRar, support_va);
                SaveShelfCache(shelfGuid, file_list);
            }
            AllFileList.Clear();
            {
                int index = 0;
                foreach (Common.FileInfoCache it in file_list) {
                    // Entries without a Uri are skipped, so Index counts only the items that are
                    // kept.
                    if (it.Uri != null) {
                        var item     = new CatalogItem();
                        item.Index   = index++;
                        item.SetUri(it.Uri, !it.IsDir);
                        item.DBEntry = Common.BookDB.GetOrCreate(it);
                        // An item counts as new when it was added at or after UpdatedDate.
                        item.isNewItem = item.DBEntry.AddedDate >= UpdatedDate;
                        item.isFolder = it.IsDir;
                        item.Update();
                        AllFileList.Add(item);
                    }
                }
            }

            {
                // The items are copied into a List<BookFileInfo> because List<CatalogItem> cannot
                // be passed where List<BookFileInfo> is expected.
                var fileinfos = new List<BookFileInfo>();
                foreach(var it in AllFileList) {
                    fileinfos.Add(it);
                }
                AuthorInfoList = Common.BookUtility.GetAuthorInfoList(fileinfos);
                FolderList     = Common.BookUtility.GetFolderList(fileinfos);
                TagList        = Common.BookUtility.GetTagList(fileinfos);
            }

            Common.BookUtility.CreateSearchIndex(AllFileList, FolderList, AuthorInfoList);
            {
                // Index is renumbered to follow this author, series, volume order, and the boxing
                // below relies on equal keys being adjacent.
                var sorted_item = AllFileList.OrderBy(a=>a.Author).ThenBy(a=>a.Series).ThenBy(a=>a.Volume);
                int sortindex = 0;
                {
                    var list0 = new List<CatalogItem>(AllFileList.Count);
                    foreach(var it in sorted_item) {
                        it.Index = sortindex++;
                        list0.Add(it);
                    }
                    AllFileList = list0;
                }


                //
                // 本棚機能登場でややこしくなっている
                //
                if (AllFileList.Count> 0) {
                    // The extra capacity leaves room for box items inserted among the books.
                    var NewList = new List<CatalogItem>((int)(AllFileList.Count*1.2));
                    var InBoxList = new List<BookFileInfo>();
                    int boxid = 1;
                    // Runs of one item do not become boxes, and boxid only advances when a box is
                    // created. The box is added after its last member, so in Series and Author
                    // mode it directly follows its group.
                    Action Create = delegate{
                        if (InBoxList.Count <= 1)
                            return;
                        var item = CatalogItem.CreateBox(this, boxid++, InBoxList, rule, sortmode);
                        item.Index = sortindex++;
                        item.Update();
                        NewList.Add(item);
                    };

                    // Groups are runs of equal Series in sorted order. Series X,X,Y,Z,Z gives
                    // boxes for X and Z, and Y stays single. A series split by another author
                    // forms two separate runs.
                    if (rule == BookFileInfo.BoxingRule.Series) {
                        string  cur_series = AllFileList[0].Series;
                        foreach(var item in AllFileList) {
                            if (cur_series != item.Series) {
                                Create();
                                cur_series = item.Series;
                                InBoxList.Clear();
                            }
                            InBoxList.Add(item);
                            item.Index = sortindex++;
                            NewList.Add(item);
                        }
                        Create();
                        AllFileList = NewList;
                    } else if (rule == BookFileInfo.BoxingRule.Author) {
                        // Groups are runs of equal AuthorIndex, with the sort by author name
                        // keeping one author's items together.
                        int  cur_author = AllFileList[0].AuthorIndex;
                        foreach(var item in AllFileList) {
                            if (cur_author != item.AuthorIndex) {
                                Create();
                                cur_author = item.AuthorIndex;
                                InBoxList.Clear();
                            }
                            InBoxList.Add(item);
                            item.Index = sortindex++;
                            NewList.Add(item);
                        }
                        Create();
                        AllFileList = NewList;
                    } else if (rule == BookFileInfo.BoxingRule.Folder) {
                        // OrderBy is stable, so items keep their author order within a folder.
                        // NewList collects only the boxes, which are appended to AllFileList. The
                        // combined list is then renumbered by author, series and volume; only
                        // Index changes, not the order of the list.
                        var list = AllFileList.OrderBy(i=>i.FolderIndex);
                        int  fold_index   = 0;
                        sortindex = AllFileList.Count;
                        foreach(var it in list) {
                            if (fold_index != it.FolderIndex) {
                                Create();
                                fold_index = it.FolderIndex;
                                InBoxList.Clear();
                            }
                            InBoxList.Add(it);
                        }
                        Create();
                        foreach(var it in NewList) {
                            AllFileList.Add(it);
                        }
                        var sorted_item2 = AllFileList.OrderBy(a=>a.Author).ThenBy(a=>a.Series).ThenBy(a=>a.Volume);
                        sortindex = 0;
                        foreach(var it in sorted_item2) {
                            it.Index = sortindex++;
                        }
                    }
                }
            }
            }catch(Exception e) {
                // ErrorMes holds the full exception text, stack trace included.
                ErrorOccurred = true;
                ErrorMes      = e.ToString();
            }finally {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// The cache file is named after the shelf GUID in ShelfCacheFilePath and written as XML in
        /// UTF-8 without a byte order mark. Any failure is ignored, so a bad write only costs a
        /// rescan next time.
        /// </summary>
        private void SaveShelfCache(Guid guid, List<Common.FileInfoCache> list) {
            if (list == null)
                return;
            try{
            string file_name = guid.ToString() + ".xml";
            string path = Common.Config.v.ShelfCacheFilePath + "\\" + file_name;
            if (System.IO.File.Exists(path))
                System.IO.File.Delete(path);
            using (System.IO.StreamWriter str = new System.IO.StreamWriter(path, false, new UTF8Encoding(false))) {
                var xs = new System.Xml.Serialization.XmlSerializer(typeof(List<Common.FileInfoCache>));
                xs.Serialize(str, list);
            }
            }catch {}
        }
        /// <summary>
        /// Returns null for a missing file, a read or parse error, or an empty list, and each of
        /// these makes Init rescan.
        /// </summary>
        private List<Common.FileInfoCache> LoadShelfCache(Guid guid) {
            try{
            string file_name = guid.ToString() + ".xml";


            List<Common.FileInfoCache> rec;
            using (System.IO.StreamReader str = new System.IO.StreamReader(Common.Config.v.ShelfCacheFilePath + "\\" + file_name, new UTF8Encoding(false))) {
                var xs = new System.Xml.Serialization.XmlSerializer(typeof(List<Common.FileInfoCache>));
                rec = (List<Common.FileInfoCache>)xs.Deserialize(str);
            }
            if (rec.Count == 0)
                return null;
            return rec;
            } catch {}
            return null;
        }

        /// <summary>
        /// Errors are ignored, including a missing file.
        /// </summary>
        public void DeleteShelfCache(Guid guid) {
            try{
            string file_name = guid.ToString() + ".xml";
            System.IO.File.Delete(Common.Config.v.ShelfCacheFilePath + "\\" + file_name);
            } catch{}
        }
        private void SortByAuthorAndTitle(List<CatalogItem> list) {
        }

        // 表記フィルタ
        // FilterModeによって結果を隠すかどうかを決める
        private void FilterProc(object sender, FilterEventArgs e) {
            // In None mode with a selected box, only that box's members pass. Failures are hidden
            // and search misses dimmed. In None mode without a box, folded members are hidden, and
            // a box shows only while a member passes fully. A plain item needs a full pass, so
            // search misses are hidden. In other modes boxes are hidden and every book is tested
            // alone.
            var item = e.Item as CatalogItem;

            e.Accepted = true;

            if (item == null)
                return;
            
            if (FilterMode == FilterModes.None) {
                if (FilterBoxID != -1) { // 本棚に納められた時
                    if (item.BoxID != FilterBoxID) {
                        e.Accepted = false;
                    } else if (item.IsBox) {
                        e.Accepted = false;
                    } else {
                        var ret = BookFilterProc(item);
                        if (ret == FilterRes.Fail) {
                            e.Accepted      = false;
                        } else {
                            item.Opacity    = (ret == FilterRes.Pass ? 1.0 : 0.3);
                        }
                    }
                } else if (item.HiddenByBoxing) { // ボックス化
                    e.Accepted = false;
                } else if (item.IsBox) { // 中に一冊も表示する本がない
                    // The box stays visible if at least one member passes every test, search word
                    // included; its opacity is not changed.
                    foreach (var bitem in item.BoxContents) {
                        if (BookFilterProc(bitem) == FilterRes.Pass)
                                return;
                    }
                    e.Accepted = false;
                } else {
                    if (BookFilterProc(item) != FilterRes.Pass) {
                        e.Accepted      = false;
                    } else {
                        item.Opacity    = 1.0;
                    }
                }
            } else { // フォルダ とか タグとか 検索 とか
                if (item.IsBox) {
                    e.Accepted = false;
                } else {
                    var ret = BookFilterProc(item);
                    if (ret == FilterRes.Fail) {
                        e.Accepted      = false;
                    } else if (ret == FilterRes.FailWord) {
                        item.Opacity    = 0.3;
                    } else {
                        item.Opacity    = 1.0;
                    }
                }
            }
        }
        /// <summary>
        /// Tests run in order: folder or author match for the current mode, then the flag groups,
        /// then the search word. Only the word miss returns FailWord.
        /// </summary>
        private FilterRes BookFilterProc(BookFileInfo item) {
            BookFileInfo.MaskBit bits = item.MaskBits & ~FilterMaskBits;
            
            if (FilterMode == FilterModes.Folder && item.FolderIndex != FilterFolderIndex) {
                return FilterRes.Fail;
            }
            if (FilterMode == FilterModes.Author && item.AuthorIndex != FilterAuthorIndex) {
                return FilterRes.Fail;
            }
            
            // Each group must keep a bit after masking, so an item with no rating flag at all
            // always fails.
            if ((bits & BookFileInfo.MaskBit.Label_Bits) == 0 || (bits & BookFileInfo.MaskBit.Read_Bits) == 0 || (bits & BookFileInfo.MaskBit.Rating_Bits) == 0) {
                return FilterRes.Fail;
            }
            
            if (FilterSearchWord != "" && !StringContains(item.FileName, FilterSearchWord)) {
                return FilterRes.FailWord;
            }
            return FilterRes.Pass;
        }
        /// <summary>
        /// An ordinal case-insensitive match is tried first. Then a current-culture match that
        /// ignores kana type lets a hiragana search find katakana text.
        /// </summary>
        private bool StringContains(string src, string target) {
            // 大小文字 非依存 検索系
            if (src.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0) {
                return true;
            }

            // ひらがな・カタカナ は 無視で検索したい人用
            // 他にもいろいろオプションあるけど多分問題ない
            if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(src, target, CompareOptions.IgnoreKanaType) >= 0) {
                return true;
            }

            return false;
        }
        /// <summary>
        /// A member and its box share the BoxID, and GetBox resolves either one to the box. No
        /// match makes First throw InvalidOperationException, which is caught, and null is
        /// returned.
        /// </summary>
        public BookFileInfo FindBox(int boxid) {
            if (boxid == -1)
                return null;

            try {
                return AllFileList.Where(b=>b.BoxID == boxid).First().GetBox();
            } catch {}
            return null;
        }
    }
}
