/*
 * Shows one book at a time, from a folder, a zip or a rar, as a list of jpg/png pages in natural
 * order, and moves through that book and its neighbours in the list passed to Open. Position runs
 * from -1 to pages.Count. The two extra states beyond the real pages show a top-of-book note and a
 * next-book panel, and a second step past them opens the neighbouring book. Taps, wheel and keys
 * all end in Next, Prev, MoveTo or ExecuteCommand. These change position and call ShowPosition,
 * which loads the page, records the bookmark and updates the notes. Rating, label and cover edits
 * go through the book's DBEntry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using CatalogViewer;
using Common;
using Res = NorreVo.Properties.Resources;

namespace PageViewer
{
    /// <summary>
    /// PageViewMainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PageViewMainWindow : Window
    {
        // ページの入れ物の種類
        private enum PageSource
        {
            /// <summary>
            /// LoadPageList picks Folder when the path is an existing directory, Rar by a .rar/.cbr
            /// extension, and Zip for everything else.
            /// </summary>
            Zip,
            Rar,
            Folder,
        }

        // カスタム表紙を保存したときに呼ばれる
        public Action<CatalogItem> CoverChanged;

        /// <summary>
        /// Turns a tap position and size of the page area into a TapCommands value, with a separate
        /// choice for double clicks.
        /// </summary>
        private readonly TapAssign tapAssign = new TapAssign();
        // シングルクリックのコマンドは、ダブルクリックの時間が過ぎてから実行する
        private readonly System.Windows.Threading.DispatcherTimer tapTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime) };
        /// <summary>
        /// Command from the latest single click; the timer's Tick runs it unless a second click
        /// arrives first.
        /// </summary>
        private TapCommands pendingTap;
        private readonly PageViewMainWindowViewModel viewModel = new PageViewMainWindowViewModel();

        // 開いている本と、その前後の本
        private List<CatalogItem> books;
        /// <summary>
        /// Index of the open book in books; HasNextBook and HasPrevBook compare against it.
        /// </summary>
        private int bookIndex;
        private CatalogItem item;

        // ページ（フォルダーならファイルのフルパス、書庫ならエントリ名）
        private PageSource source;
        private string bookPath;
        private List<string> pages = new List<string>();
        /// <summary>
        /// Set only for rar books; ReadPage reopens this same object with no arguments for every
        /// page, so it must be the one LoadPageList opened for the current book.
        /// </summary>
        private UnRar rar;

        // 表示位置：-1 は最初のページの前、pages.Count は最後のページの次
        private int position;
        /// <summary>
        /// Page whose bitmap is loaded; -1 forces ShowPosition to load again even if the new book's
        /// page number matches the old one.
        /// </summary>
        private int shownPage = -1;
        private BitmapImage pageBitmap;

        /// <summary>
        /// Switched by ToggleFitWidth; when set, hairpin commands scroll inside the page before
        /// changing page.
        /// </summary>
        private bool fitWidth;
        /// <summary>
        /// Makes PrepareNextBook run once per open book; OpenBook resets it.
        /// </summary>
        private bool nextBookReady;
        /// <summary>
        /// Set while UpdateBookMenu fills the combo boxes, so the SelectionChanged handlers do not
        /// write the loaded values back as user changes.
        /// </summary>
        private bool menuUpdating;
        /// <summary>
        /// Book captured when the cover editor opens, so CoverChanged reports the book the cover
        /// came from even if another book was opened meanwhile.
        /// </summary>
        private CatalogItem coverItem;

        public PageViewMainWindow()
        {
            InitializeComponent();
            DataContext = viewModel;

            // The index of each item is the rating value 0 to 5; UpdateBookMenu and
            // RatingBox_SelectionChanged use index and rating interchangeably.
            RatingBox.Items.Add(Res.PV_Rating0);
            RatingBox.Items.Add(Res.PV_Rating1);
            RatingBox.Items.Add(Res.PV_Rating2);
            RatingBox.Items.Add(Res.PV_Rating3);
            RatingBox.Items.Add(Res.PV_Rating4);
            RatingBox.Items.Add(Res.PV_Rating5);

            // Index 0 means no label, and the configured labels follow in order, so the selected
            // index is stored directly as the label value.
            LabelBox.Items.Add(Res.PV_Label_None);
            foreach (var label in Config.nv.ColorLabels)
            {
                LabelBox.Items.Add(label.Name);
            }

            // Picking a file in the list jumps straight to that page index.
            FileList.PageChanged = page => MoveTo(page, false);
            CoverEdit.Closed = CoverEdit_Closed;
            // The timer fires once per single click: it stops itself, then runs the command saved
            // in pendingTap.
            tapTimer.Tick += (s, e) => { tapTimer.Stop(); ExecuteCommand(pendingTap); };
            // Stopping the timer here keeps a pending single-click command from running after the
            // window has closed.
            Closed += (s, e) => tapTimer.Stop();
        }

        // books[index] を page ページから開く。ほかの本は前後の本になる
        public void Open(List<CatalogItem> books, int index, int page)
        {
            // The list is kept as given; its other items become the previous and next books.
            this.books = books;
            OpenBook(index, page);
        }

        private bool HasNextBook
        {
            get
            {
                // Needs books to have been set by Open before any navigation.
                return bookIndex + 1 < books.Count;
            }
        }

        private bool HasPrevBook
        {
            get
            {
                return bookIndex > 0;
            }
        }

        private void OpenBook(int index, int page)
        {
            bookIndex = index;
            item = books[index];
            bookPath = item.Uri.LocalPath;
            // Sets source and pages first; everything below, including the file list, depends on
            // them.
            LoadPageList();

            var entries = new List<EntryFileData>();
            for (int i = 0; i < pages.Count; i++)
            {
                // Folder pages are full paths, so only the file name is listed; archive entry
                // names are shown as they are.
                string name = source == PageSource.Folder ? Path.GetFileName(pages[i]) : pages[i];
                entries.Add(new EntryFileData { PageIndex = i, FileName = name });
            }
            FileList.Init(entries);

            if (item.DBEntry != null)
            {
                item.DBEntry.OpenCount++;
                item.DBEntry.LastOpened = DateTime.Now;
                // -1 marks a book in which no pages could be read.
                item.DBEntry.TotalPages = pages.Count > 0 ? pages.Count : -1;
            }
            HistoryManager.Add(bookPath);

            string title = string.IsNullOrEmpty(item.Title) ? Path.GetFileName(bookPath) : item.Title;
            Title = title + " - " + Res.AppName;

            UpdateBookMenu();

            // Per-book state is reset before showing the page: the next-book panel must be rebuilt
            // and the first page reloaded.
            nextBookReady = false;
            shownPage = -1;
            pageBitmap = null;
            // Clamps the requested page; Prev passes int.MaxValue, so with 10 pages it becomes 9.
            // With no pages Min gives -1 and Max lifts it to 0, which equals pages.Count, so the
            // next-book panel appears at once.
            position = Math.Max(0, Math.Min(page, pages.Count - 1));
            ShowPosition(false);
        }

        // ページ（jpg/jpeg/png）の一覧を自然順で作る
        private void LoadPageList()
        {
            pages = new List<string>();
            // Cleared so a rar object from the previous book is not reused for a zip or folder.
            rar = null;
            try
            {
                if (Directory.Exists(bookPath))
                {
                    source = PageSource.Folder;
                    // Only files directly in the folder count; subfolders are not searched.
                    pages = Directory.GetFiles(bookPath).Where(IsPageName).OrderBy(p => p, new NaturalComparer()).ToList();
                }
                else if (IsRarName(bookPath))
                {
                    source = PageSource.Rar;
                    rar = new UnRar();
                    var names = new List<string>();
                    // In list mode each header is read and Skip moves past the entry's data;
                    // directory entries are left out.
                    rar.Open(bookPath, UnRar.OpenMode.List);
                    while (rar.ReadHeader())
                    {
                        if (!rar.CurrentFile.IsDirectory && IsPageName(rar.CurrentFile.FileName))
                        {
                            names.Add(rar.CurrentFile.FileName);
                        }
                        rar.Skip();
                    }
                    // Closed after listing; ReadPage opens it again for every page it extracts.
                    rar.Close();
                    pages = names.OrderBy(p => p, new NaturalComparer()).ToList();
                }
                else
                {
                    source = PageSource.Zip;
                    using (var archive = ZipFile.OpenRead(bookPath))
                    {
                        // FullName includes subfolder paths, so pages anywhere in the zip are
                        // listed; folder entries are excluded by the extension check.
                        pages = archive.Entries.Select(p => p.FullName).Where(IsPageName).OrderBy(p => p, new NaturalComparer()).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves an empty page list, which ShowPosition reports as having no
                // valid pages.
                SysLog.WriteError(this, ex.Message, "LoadPageList");
                if (rar != null)
                {
                    rar.Close();
                }
                pages = new List<string>();
            }
        }

        private static bool IsPageName(string name)
        {
            // Case-insensitive, so ".JPG" counts; any other image type is ignored.
            return name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(".png", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsRarName(string path)
        {
            return path.EndsWith(".rar", StringComparison.OrdinalIgnoreCase)
                || path.EndsWith(".cbr", StringComparison.OrdinalIgnoreCase);
        }

        // ページを読み込んで固定したビットマップにする（読めなければ null）
        private BitmapImage LoadPage(int index)
        {
            try
            {
                // The stream holds the whole page in memory, so reading from the file or archive
                // has ended by the time the image is decoded.
                using (var stream = ReadPage(pages[index]))
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    // Rewinds because the zip path copies into the stream and leaves it at the
                    // end.
                    stream.Position = 0;
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    // OnLoad decodes everything during EndInit, so disposing the stream at the end
                    // of the using block does not affect the image.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.StreamSource = stream;
                    bmp.EndInit();
                    // A frozen bitmap cannot change and can be used from other threads.
                    bmp.Freeze();
                    return bmp;
                }
            }
            catch (Exception ex)
            {
                SysLog.WriteError(this, ex.Message, "LoadPage");
                return null;
            }
        }

        private MemoryStream ReadPage(string name)
        {
            if (source == PageSource.Folder)
            {
                // Folder pages are full paths, so name can be read directly.
                return new MemoryStream(File.ReadAllBytes(name));
            }

            if (source == PageSource.Rar)
            {
                MemoryStream ms = null;
                rar.Open();
                try
                {
                    // Scans headers from the start until a name matches exactly; if none does,
                    // null is returned.
                    while (rar.ReadHeader())
                    {
                        if (rar.CurrentFile.FileName == name)
                        {
                            ms = rar.ExtractToMemoryStream();
                            break;
                        }
                        rar.Skip();
                    }
                }
                finally
                {
                    // Closed even if extraction throws, so the next page can open the file again.
                    rar.Close();
                }
                return ms;
            }

            // The zip is opened again for each page and the entry is copied into memory, because
            // the entry's stream cannot be used once the archive is disposed.
            using (var archive = ZipFile.OpenRead(bookPath))
            {
                var entry = archive.GetEntry(name);
                if (entry == null)
                {
                    return null;
                }
                var ms = new MemoryStream();
                using (var stream = entry.Open())
                {
                    stream.CopyTo(ms);
                }
                return ms;
            }
        }

        // 表示位置に合わせて、ページ、お知らせ、次の本の案内を出す
        private void ShowPosition(bool fromBottom)
        {
            int count = pages.Count;
            if (count == 0)
            {
                pageBitmap = null;
                PageImage.Source = null;
            }
            else
            {
                // The extra positions show the nearest real page: -1 shows page 0 and pages.Count
                // shows the last page.
                int page = Math.Max(0, Math.Min(position, count - 1));
                // Moving from page 0 to position -1 keeps the same page, so there is no reload and
                // no scroll reset.
                if (page != shownPage)
                {
                    shownPage = page;
                    pageBitmap = LoadPage(page);
                    PageImage.Source = pageBitmap;
                    // fromBottom is set when stepping back in fit-width mode, so reading continues
                    // from the bottom of the previous page.
                    if (fromBottom)
                    {
                        PageScroller.ScrollToBottom();
                    }
                    else
                    {
                        PageScroller.ScrollToTop();
                    }
                    if (item.DBEntry != null)
                    {
                        // The bookmark records the page on screen, not the position, so it never
                        // holds -1 or pages.Count.
                        item.DBEntry.Bookmark = page;
                    }
                    // The file list follows along only while the menu is open; ToggleMenu syncs it
                    // when the menu is shown.
                    if (MenuPanel.Visibility == Visibility.Visible)
                    {
                        FileList.Select(page);
                    }
                }
            }

            // Lines shown together: for example, position -1 with a previous book gives the
            // top-page note and the open-previous-book prompt on two lines.
            var notes = new List<string>();
            if (count == 0)
            {
                notes.Add(Res.NoValidPages);
            }
            else if (position < 0)
            {
                notes.Add(Res.PV_TopPageNote);
            }
            if (position < 0 && HasPrevBook)
            {
                notes.Add(Res.PV_OpenPrevBook);
            }
            NoteText.Text = string.Join("\n", notes);
            NoteBorder.Visibility = notes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Reached by stepping past the last page; with no pages, position 0 already qualifies.
            if (position >= count)
            {
                PrepareNextBook();
                NextBookPanel.Visibility = Visibility.Visible;
            }
            else
            {
                NextBookPanel.Visibility = Visibility.Collapsed;
            }
        }

        // 次の本の案内（次の本がなければ最後のページのお知らせ）
        private void PrepareNextBook()
        {
            // The panel content depends only on the book list and is built once per open book.
            if (nextBookReady)
            {
                return;
            }
            nextBookReady = true;

            if (HasNextBook)
            {
                var next = books[bookIndex + 1];
                // Uses the next book's cached image when there is one, otherwise reads the first
                // image from its folder or archive.
                viewModel.NextBookImage = next.Image ?? LoadTopImage(next.Uri.LocalPath);
                viewModel.NextBookTitle = next.Title;
                viewModel.NextBookAuthor = next.Author;
                viewModel.NextBookMessage = Res.PV_OpenNextBook;
            }
            else
            {
                viewModel.NextBookImage = null;
                viewModel.NextBookTitle = null;
                viewModel.NextBookAuthor = null;
                viewModel.NextBookMessage = Res.PV_LastPageNote;
            }
        }

        private BitmapImage LoadTopImage(string path)
        {
            // Chooses the reader the same way LoadPageList does: existing directory, then rar
            // extension, then zip; any failure gives no image.
            try
            {
                if (Directory.Exists(path))
                {
                    return ImagingUtility.GetTopImageInFolder(path, 300);
                }
                if (IsRarName(path))
                {
                    return ImagingUtility.GetTopImageInRar(path, 300);
                }
                return ImagingUtility.GetTopImageInZip(path, 300);
            }
            catch (Exception ex)
            {
                SysLog.WriteError(this, ex.Message, "LoadTopImage");
                return null;
            }
        }

        private void MoveTo(int newPosition, bool fromBottom)
        {
            // Not clamped here; ShowPosition copes with out-of-range positions.
            position = newPosition;
            ShowPosition(fromBottom);
        }

        // 次へ：最後のページの次で次の本の案内、もう一度で次の本を開く
        private void Next()
        {
            // With 3 pages, Next moves through 0, 1, 2 and 3, where 3 shows the next-book panel;
            // the next Next opens the next book at page 0. Without a next book, position stays at
            // 3.
            if (position < pages.Count)
            {
                MoveTo(position + 1, false);
            }
            else if (HasNextBook)
            {
                OpenBook(bookIndex + 1, 0);
            }
        }

        // 前へ：最初のページの前でお知らせ、もう一度で前の本を最後のページから開く
        private void Prev(bool fromBottom)
        {
            // From page 0 the first Prev goes to -1 and shows the note; the next one opens the
            // previous book at int.MaxValue, which OpenBook clamps to its last page.
            if (position >= 0)
            {
                MoveTo(position - 1, fromBottom);
            }
            else if (HasPrevBook)
            {
                OpenBook(bookIndex - 1, int.MaxValue);
            }
        }

        // 幅に合わせた表示で、ページの中をスクロールできるか
        private bool CanScrollPage
        {
            get
            {
                // Scrolling within a page happens only in fit-width mode and on a real page, never
                // on the -1 or pages.Count states.
                return fitWidth && position >= 0 && position < pages.Count;
            }
        }

        // ヘアピン送り：ページの下まで 1 画面ずつスクロールしてから次のページへ
        private void NextHairpin()
        {
            // The 1-unit margin absorbs rounding. Example: viewport 600 and extent 1500 scroll
            // from 0 to 600; at offset 900 the bottom reaches 1500, past the 1499 limit, so Next
            // runs.
            if (CanScrollPage && PageScroller.VerticalOffset + PageScroller.ViewportHeight < PageScroller.ExtentHeight - 1)
            {
                PageScroller.ScrollToVerticalOffset(PageScroller.VerticalOffset + PageScroller.ViewportHeight);
            }
            else
            {
                Next();
            }
        }

        // ヘアピン戻し：ページの上まで 1 画面ずつスクロールしてから前のページの下へ
        private void PrevHairpin()
        {
            if (CanScrollPage && PageScroller.VerticalOffset > 0)
            {
                PageScroller.ScrollToVerticalOffset(PageScroller.VerticalOffset - PageScroller.ViewportHeight);
            }
            else
            {
                // Passing fitWidth makes the previous page start at its bottom only when hairpin
                // scrolling is in use.
                Prev(fitWidth);
            }
        }

        // 画面に合わせる／幅に合わせるを切り替える
        private void ToggleFitWidth()
        {
            fitWidth = !fitWidth;
            // Disabled fits the page to the viewport's height; Hidden lets it grow taller and be
            // scrolled without a visible bar.
            PageScroller.VerticalScrollBarVisibility = fitWidth ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Disabled;
            PageScroller.ScrollToTop();
        }

        private void ToggleMenu()
        {
            if (MenuPanel.Visibility == Visibility.Visible)
            {
                MenuPanel.Visibility = Visibility.Collapsed;
                // Returns keyboard focus to the window after the menu closes.
                Focus();
            }
            else
            {
                MenuPanel.Visibility = Visibility.Visible;
                if (pages.Count > 0)
                {
                    // Guarded because shownPage stays -1 while a book has no pages.
                    FileList.Select(shownPage);
                }
            }
        }

        private void ExecuteCommand(TapCommands command)
        {
            switch (command)
            {
                case TapCommands.Menu:
                    ToggleMenu();
                    break;
                case TapCommands.NextPage:
                    Next();
                    break;
                case TapCommands.PrevPage:
                    Prev(false);
                    break;
                case TapCommands.TopPage:
                    MoveTo(0, false);
                    break;
                case TapCommands.LastPage:
                    // Max keeps the target at 0 for a book with no pages.
                    MoveTo(Math.Max(pages.Count - 1, 0), false);
                    break;
                case TapCommands.NextBook:
                    if (HasNextBook)
                    {
                        OpenBook(bookIndex + 1, 0);
                    }
                    break;
                case TapCommands.PrevBook:
                    if (HasPrevBook)
                    {
                        // Unlike Prev, this opens the previous book at page 0 rather than its last
                        // page.
                        OpenBook(bookIndex - 1, 0);
                    }
                    break;
                case TapCommands.SmartZoom:
                    ToggleFitWidth();
                    break;
                case TapCommands.NextHairpin:
                    NextHairpin();
                    break;
                case TapCommands.PrevHairpin:
                    PrevHairpin();
                    break;
            }
        }

        private void PageArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(PageArea);
            // Each press cancels a waiting single click. On the second press of a double click
            // this drops the single command, so only the double-click command runs.
            tapTimer.Stop();
            pendingTap = tapAssign.GetCommand(p.X, p.Y, PageArea.ActualWidth, PageArea.ActualHeight, e.ClickCount == 2);
            if (e.ClickCount == 2)
            {
                ExecuteCommand(pendingTap);
            }
            else
            {
                // The single-click command waits one system double-click time, so that a following
                // second click can replace it.
                tapTimer.Start();
            }
            e.Handled = true;
        }

        // ホイール：下で次のページ、上で前のページ
        private void PageArea_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative delta means the wheel turned toward the user, which goes to the next
            // page.
            if (e.Delta < 0)
            {
                Next();
            }
            else if (e.Delta > 0)
            {
                Prev(false);
            }
            e.Handled = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Right:
                case Key.PageDown:
                case Key.Space:
                    Next();
                    break;
                case Key.Left:
                case Key.PageUp:
                    Prev(false);
                    break;
                case Key.Home:
                    MoveTo(0, false);
                    break;
                case Key.End:
                    MoveTo(Math.Max(pages.Count - 1, 0), false);
                    break;
                case Key.Escape:
                    Close();
                    break;
                default:
                    // Other keys return without setting Handled, so they reach the window's other
                    // handlers.
                    return;
            }
            e.Handled = true;
        }

        // 評価・ラベル・表紙のメニューは DB のある本だけ
        private void UpdateBookMenu()
        {
            if (item.DBEntry == null)
            {
                BookMenu.Visibility = Visibility.Collapsed;
                return;
            }
            BookMenu.Visibility = Visibility.Visible;

            menuUpdating = true;
            int rating = item.DBEntry.Rating;
            // Out-of-range values show index 0; for example a stored rating of 7 shows index 0,
            // and menuUpdating keeps that from being saved.
            RatingBox.SelectedIndex = (rating >= 0 && rating < RatingBox.Items.Count) ? rating : 0;
            int label = item.DBEntry.Label;
            LabelBox.SelectedIndex = (label >= 0 && label < LabelBox.Items.Count) ? label : 0;
            menuUpdating = false;
        }

        private void RatingBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared; that case is ignored instead of
            // being saved.
            if (!menuUpdating && item != null && item.DBEntry != null && RatingBox.SelectedIndex >= 0)
            {
                item.ChangeRating(RatingBox.SelectedIndex);
            }
        }

        private void LabelBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!menuUpdating && item != null && item.DBEntry != null && LabelBox.SelectedIndex >= 0)
            {
                item.ChangeLabel(LabelBox.SelectedIndex);
            }
        }

        // 表示中のページから表紙を切り抜く
        private void CoverButton_Click(object sender, RoutedEventArgs e)
        {
            // A cover can be cut only from a page that has been loaded, and only for a book with a
            // database entry.
            if (pageBitmap == null || item.DBEntry == null)
            {
                return;
            }
            coverItem = item;
            CoverEdit.Source = pageBitmap;
            // The cover editor receives the book's database ID, not its path.
            CoverEdit.BookID = item.DBEntry.ID;
            CoverEdit.Show();
        }

        private void CoverEdit_Closed(bool ok)
        {
            if (ok)
            {
                // The editor is hidden whether or not it was confirmed; listeners are told only
                // when a cover was saved.
                CoverChanged?.Invoke(coverItem);
            }
            CoverEdit.Hide();
        }
    }
}
