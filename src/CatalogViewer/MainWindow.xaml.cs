/*
 * Switches between a shelf screen of grouped shelves and a catalog screen that shows the books of
 * one opened shelf. Shelf edits change the in-memory shelf set, rebuild the group controls from it
 * and write the list back to the configured file. Opening a shelf scans it on a worker thread into
 * a BookManager. The results then fill the observable collection behind a CollectionViewSource
 * whose filter is the manager's handler, and the saved view mode, selection and scroll position
 * are restored. Filter, sort, size and mode changes set manager or view properties and refresh the
 * view, after which the book-info balloon is placed again and the thumbnails of realised items are
 * queued on the loader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using Common;
using Res = NorreVo.Properties.Resources;

namespace CatalogViewer
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック。本棚画面とカタログ画面を切り替えて表示する。
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 吹き出し（BookInfoControl）の置き場所。
        /// 子を測るだけで配置はしない。配置は PartableWrapPanel が InsertControl.Arrange で行う。
        /// 本の一覧と同じセルに、パネルと同じ原点・幅になるよう重ねて置く。
        /// </summary>
        private class BalloonHost : Panel
        {
            /// <summary>
            /// Each child is measured with the full width and unbounded height, so its DesiredSize
            /// is its natural height, which the panel can use to open a gap. Returning an empty
            /// size means the host itself asks nothing of the grid cell.
            /// </summary>
            protected override Size MeasureOverride(Size availableSize)
            {
                foreach (UIElement child in this.InternalChildren)
                {
                    child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                }
                return new Size();
            }

            /// <summary>
            /// Taking the whole final size keeps the host as large as its cell, so with
            /// ClipToBounds set any part of the balloon outside the list area is cut off.
            /// </summary>
            protected override Size ArrangeOverride(Size finalSize)
            {
                return finalSize;
            }
        }

        // 大きさの段階（小・中・大）ごとのアイテムの大きさ（余白込み）
        private static readonly Size[] ItemSizes = { new Size(110, 140), new Size(160, 210), new Size(230, 300) };

        // 本棚
        private readonly NorreVo.Shelf.ShelfListSet shelfSet = new NorreVo.Shelf.ShelfListSet();

        // 開いている本棚とその本
        private NorreVo.Shelf.ShelfListItem shelf;
        /// <summary>
        /// Non-null only while a catalog is loaded: CatalogLoaded sets it, and ClearCatalog
        /// disposes it and sets it back to null. Most catalog handlers return early while it is
        /// null.
        /// </summary>
        private BookManager manager;
        /// <summary>
        /// Holds the manager's AllFileList, books and boxes alike. Filtering and sorting happen
        /// only in the view over it, never in this collection.
        /// </summary>
        private readonly ObservableRangeCollection<CatalogItem> items = new ObservableRangeCollection<CatalogItem>();
        /// <summary>
        /// Its Filter carries the current manager's FilterEventHandler, added in CatalogLoaded and
        /// removed in ClearCatalog, so handlers from disposed managers do not pile up. ApplySort
        /// owns its SortDescriptions.
        /// </summary>
        private readonly CollectionViewSource viewSource;
        private readonly ItemImageLoader loader;
        /// <summary>
        /// Set by CatalogPanel_Loaded when the list's items panel appears. Until then it is null,
        /// so every layout and scroll helper checks it first.
        /// </summary>
        private PartableWrapPanel panel;
        private readonly BookInfoControl bookInfo;
        private readonly BalloonHost balloonHost;

        // 表示モード
        private ViewMode viewMode = ViewMode.AllBook;
        /// <summary>
        /// The mode to return to when leaving a box. OpenBox updates it only when entering from a
        /// non-box mode, so opening a box while already inside one keeps the outer mode.
        /// </summary>
        private ViewMode modeBeforeBox = ViewMode.AllBook;
        /// <summary>
        /// These record whether FolderList and AuthorList were initialised for the current manager.
        /// ClearCatalog resets them, so each list is built lazily the first time its mode is
        /// entered, and SaveCatalogState records selections only from lists that are ready.
        /// </summary>
        private bool folderListReady;
        private bool authorListReady;
        /// <summary>
        /// True only while RestoreCatalogState sets SortCombo. SortCombo_SelectionChanged then
        /// neither writes SortMode back nor sorts, because ApplySort is called right after.
        /// </summary>
        private bool restoring;

        public MainWindow()
        {
            // Named elements exist only after InitializeComponent, so all wiring below must follow
            // it.
            this.InitializeComponent();

            // 本の一覧
            this.viewSource = new CollectionViewSource { Source = this.items };
            // The list is bound to the view, not to items, so the view's filter and sort
            // descriptions decide what is shown and in what order.
            this.CatalogList.ItemsSource = this.viewSource.View;

            this.loader = new ItemImageLoader();
            this.loader.Start();

            // 本の情報の吹き出し
            this.bookInfo = new BookInfoControl { Visibility = Visibility.Collapsed };
            // Both callbacks ignore the uri. OpenViewer takes the book from bookInfo.Item, and db
            // only supplies the bookmark when continuing.
            this.bookInfo.Started = (uri, db) => this.OpenViewer(true, db);
            this.bookInfo.Continued = (uri, db) => this.OpenViewer(false, db);
            this.bookInfo.StartedEx = this.StartExternalViewer;
            // While the balloon reports a locked operation, the whole window is disabled.
            this.bookInfo.OperationLocked = locked => this.IsEnabled = !locked;
            this.bookInfo.Boxed = this.BookInfo_Boxed;
            this.bookInfo.BoxExtracted = this.OpenBox;
            this.bookInfo.SizeChanged += this.BookInfo_SizeChanged;

            // The host goes in row 1 of CatalogArea, which puts it over the list.
            // CatalogPanel_Loaded later sets its margin from the panel's position.
            this.balloonHost = new BalloonHost { ClipToBounds = true };
            this.balloonHost.Children.Add(this.bookInfo);
            this.balloonHost.PreviewMouseWheel += this.BalloonHost_PreviewMouseWheel;
            Grid.SetRow(this.balloonHost, 1);
            this.CatalogArea.Children.Add(this.balloonHost);

            // フォルダ・著者・絞り込み
            this.FolderList.FolderChanged = this.FolderList_FolderChanged;
            // All three mask filters share one handler, which rebuilds the full mask from every
            // filter instead of using the single value passed in.
            this.AuthorList.SelectionChanged = this.AuthorList_SelectionChanged;
            this.LabelFilter.MaskBitsChanged = this.Filter_MaskBitsChanged;
            this.StatusFilter.MaskBitsChanged = this.Filter_MaskBitsChanged;
            this.RatingFilter.MaskBitsChanged = this.Filter_MaskBitsChanged;

            // 本棚の情報・追加
            this.ShelfInfo.Edited = this.ShelfInfo_Edited;
            this.ShelfInfo.Deleted = this.ShelfInfo_Deleted;
            this.ShelfInfo.Updated = this.ShelfInfo_Updated;
            this.ShelfInfo.Opened = this.OpenCatalog;
            this.AddShelf.Completed = this.AddShelf_Completed;

            // ShelfGroupControl の中だけで済む変更（展開、ドロップ）も保存する
            this.GroupPanel.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.GroupPanel_Changed), true);
            // handledEventsToo is true, so clicks and drops already handled inside a group control
            // still lead to a save.
            this.GroupPanel.AddHandler(UIElement.DropEvent, new DragEventHandler(this.GroupPanel_Changed), true);

            // The list must be loaded before BuildShelfGroups, which creates one control per
            // loaded group.
            this.shelfSet.Load(Config.v.ShelfListFilePath);
            this.BuildShelfGroups();
        }

        /// <summary>
        /// 本棚の状態と本棚一覧を保存する
        /// </summary>
        public void Save()
        {
            // SaveCatalogState dereferences shelf and manager, so it runs only while a catalog is
            // open. It copies the view state into the shelf item before the shelf list is written
            // out.
            if (this.manager != null)
            {
                this.SaveCatalogState();
            }
            this.SaveShelfList();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.Save();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // グループ名の変更（ShelfGroupControl のダイアログ）から戻ったときもここで保存される
            if (this.ShelfScreen.Visibility == Visibility.Visible)
            {
                // Saving only on the shelf screen keeps reactivation during catalog use from
                // writing the file.
                this.SaveShelfList();
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter で読み始める（続きから）
            if (e.Key != Key.Enter || this.CatalogScreen.Visibility != Visibility.Visible || !this.Screens.IsEnabled)
            {
                // Enter is ignored when the catalog is hidden or Screens is disabled during a
                // scan. It is also ignored while a TextBox has focus, so typing in the search box
                // never opens a book.
                return;
            }
            if (Keyboard.FocusedElement is TextBox)
            {
                return;
            }

            CatalogItem item = this.CatalogList.SelectedItem as CatalogItem;
            // Boxes are skipped. Handled is set only when a book was actually started, so other
            // Enter handling is unaffected.
            if (item != null && !item.IsBox)
            {
                this.bookInfo.StartOrContinue();
                e.Handled = true;
            }
        }

        private void BeginWait()
        {
            // BeginWait and EndWait form a pair around each scan. Every done callback passed to
            // ScanShelf calls EndWait first, so the screens are enabled again even after a failed
            // scan.
            this.Screens.IsEnabled = false;
            this.LoadingWait.Wait();
        }

        private void EndWait()
        {
            this.LoadingWait.Cancel();
            this.Screens.IsEnabled = true;
        }

        #region 本棚画面

        private void SaveShelfList()
        {
            this.shelfSet.Save(Config.v.ShelfListFilePath);
        }

        private void BuildShelfGroups()
        {
            // Old group controls are disposed before the panel is cleared. The controls are then
            // rebuilt in Groups order, with callbacks wired anew, after every structural change.
            foreach (var old in this.GroupPanel.Children.OfType<NorreVo.Shelf.ShelfGroupControl>().ToList())
            {
                old.Dispose();
            }
            this.GroupPanel.Children.Clear();

            foreach (var group in this.shelfSet.Groups)
            {
                var ctrl = new NorreVo.Shelf.ShelfGroupControl { Margin = new Thickness(0, 0, 0, 12) };
                ctrl.Setup(group);
                ctrl.OrderChanged = this.ShelfGroup_OrderChanged;
                ctrl.Deleted = this.ShelfGroup_Deleted;
                ctrl.ItemExecuted = this.OpenCatalog;
                ctrl.ItemMenuOpened = this.ShowShelfInfo;
                this.GroupPanel.Children.Add(ctrl);
            }
        }

        private void GroupPanel_Changed(object sender, RoutedEventArgs e)
        {
            this.SaveShelfList();
        }

        private void ShelfGroup_OrderChanged(NorreVo.Shelf.ShelfGroupControl ctrl, int delta)
        {
            // Moves a group by delta positions and ignores moves that would leave the list. With
            // groups A,B,C, moving B by -1 gives index 1 and target 0, so B is removed and
            // inserted at 0, giving B,A,C. Moving C by +1 gives target 3, which is not below Count
            // 3, so nothing happens.
            int index = this.shelfSet.Groups.IndexOf(ctrl.GroupData);
            int target = index + delta;
            if (index < 0 || target < 0 || target >= this.shelfSet.Groups.Count)
            {
                return;
            }

            this.shelfSet.Groups.RemoveAt(index);
            this.shelfSet.Groups.Insert(target, ctrl.GroupData);
            this.BuildShelfGroups();
            this.SaveShelfList();
        }

        private void ShelfGroup_Deleted(NorreVo.Shelf.ShelfGroupControl ctrl)
        {
            // Removing the group entry takes it and its Items out of the saved set.
            this.shelfSet.Groups.Remove(ctrl.GroupData);
            this.BuildShelfGroups();
            this.SaveShelfList();
        }

        private void AddGroupButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new NorreVo.TextInputDialog { Owner = this, Title = "グループを追加" };
            // A cancelled dialog or a blank or whitespace-only name adds nothing.
            if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.Text))
            {
                this.shelfSet.Groups.Add(new NorreVo.Shelf.ShelfList { Name = dialog.Text });
                this.BuildShelfGroups();
                this.SaveShelfList();
            }
        }

        private void AddShelfButton_Click(object sender, RoutedEventArgs e)
        {
            this.AddShelf.Initialize(this.shelfSet, 0);
            // The two overlay pages share ShelfOverlay, so only one of them is made visible at a
            // time.
            this.ShelfInfo.Visibility = Visibility.Collapsed;
            this.AddShelf.Visibility = Visibility.Visible;
            this.ShelfOverlay.Visibility = Visibility.Visible;
        }

        private void AddShelf_Completed(NorreVo.Shelf.ShelfListItem item, int groupIndex)
        {
            this.CloseShelfOverlay();
            // A null item means the add was cancelled, and the overlay is closed either way.
            if (item == null)
            {
                return;
            }

            // With no groups, a default group is created so the new shelf has a place. An index
            // outside the list falls back to 0: groupIndex 5 with two groups adds to the first
            // group.
            if (this.shelfSet.Groups.Count == 0)
            {
                this.shelfSet.Groups.Add(new NorreVo.Shelf.ShelfList { Name = "本棚グループ" });
            }
            if (groupIndex < 0 || groupIndex >= this.shelfSet.Groups.Count)
            {
                groupIndex = 0;
            }

            this.shelfSet.Groups[groupIndex].Items.Add(item);
            this.BuildShelfGroups();
            this.SaveShelfList();
        }

        private void ShowShelfInfo(NorreVo.Shelf.ShelfListItem item)
        {
            this.ShelfInfo.Item = item;
            this.AddShelf.Visibility = Visibility.Collapsed;
            this.ShelfInfo.Visibility = Visibility.Visible;
            this.ShelfOverlay.Visibility = Visibility.Visible;
        }

        private void CloseShelfOverlay()
        {
            this.ShelfOverlay.Visibility = Visibility.Collapsed;
            this.ShelfInfo.Visibility = Visibility.Collapsed;
            this.AddShelf.Visibility = Visibility.Collapsed;
        }

        private void ShelfInfo_Edited(NorreVo.Shelf.ShelfListItem item)
        {
            this.BuildShelfGroups();
            this.SaveShelfList();
        }

        private void ShelfInfo_Deleted(NorreVo.Shelf.ShelfListItem item)
        {
            this.CloseShelfOverlay();
            // Remove is called on every group because the owning group is unknown here. Groups
            // without the item are left as they were.
            foreach (var group in this.shelfSet.Groups)
            {
                group.Items.Remove(item);
            }
            this.BuildShelfGroups();
            this.SaveShelfList();
        }

        // 「閉じる」: 閉じてから本棚を更新する
        private void ShelfInfo_Updated(NorreVo.Shelf.ShelfListItem item)
        {
            this.CloseShelfOverlay();
            this.UpdateShelf(item);
        }

        /// <summary>
        /// 本棚の更新: キャッシュを使わずに探し直し、全ての本のサムネイルを作る
        /// </summary>
        private void UpdateShelf(NorreVo.Shelf.ShelfListItem target)
        {
            // A rescan without the cache. ShelfUpdated then queues thumbnails for every book
            // found.
            this.ScanShelf(target, false, this.ShelfUpdated);
        }

        /// <summary>
        /// 本棚の本を UI スレッドの外で探し、終わったら UI スレッドで done を呼ぶ
        /// </summary>
        private void ScanShelf(NorreVo.Shelf.ShelfListItem target, bool useCache, Action<NorreVo.Shelf.ShelfListItem, BookManager> done)
        {
            // Both are process-wide settings taken from the shelf being scanned, so they must be
            // set before the scan starts.
            Config.v.BookNameRule = target.BookNameRule;
            UiResource.Init();
            this.BeginWait();

            var scan = new BookManager();
            // Init runs on the thread pool. The continuation runs on the UI synchronisation
            // context captured here, whether or not Init completed normally. done receives the
            // same target, so callers can check that it is still the open shelf.
            Task.Run(() => scan.Init(target.Uri.Uri, useCache, target.UpdateDateTime, target.ID, target.SortMode, target.BoxingRule, target.SupportVirtualArchive))
                .ContinueWith(t => done(target, scan), TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void ShelfUpdated(NorreVo.Shelf.ShelfListItem target, BookManager scan)
        {
            this.EndWait();
            // This temporary manager is used only for its scan results. The open catalog, if any,
            // keeps its own manager.
            scan.Dispose();
            if (scan.ErrorOccurred)
            {
                MessageBox.Show(this, scan.ErrorMes, Res.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var books = scan.AllFileList.Where(i => !i.IsBox).ToList();
            if (books.Count > 0)
            {
                // One thumbnail request is queued per non-box book. The window counts Loaded and
                // Errored callbacks against BaseCount, so three books give three steps.
                var window = new ThumbnailProgressWindow { Owner = this, ShelfName = target.Name, BaseCount = books.Count };
                this.loader.Add(books.Select(b => new ItemImageLoader.CallbackableRequester
                {
                    ZipFileName = b.Uri.LocalPath,
                    IdName = b.DBEntry.ID,
                    Loaded = _ => window.Progress(),
                    Errored = () => window.BadProgress(),
                }).ToList());
                window.Show();
            }

            // The new date is passed to later cached scans through Init, and the book count shown
            // for the shelf excludes boxes.
            target.UpdateDateTime = DateTime.Now;
            target.BookCount = books.Count;
            this.SaveShelfList();

            // その本棚を開いていれば読み直す
            if (target == this.shelf && this.manager != null)
            {
                // State is saved before reloading so that RestoreCatalogState after the reload
                // brings back the mode, selection and scroll.
                this.SaveCatalogState();
                this.LoadCatalog();
            }
        }

        #endregion

        #region カタログ画面: 開く・閉じる

        private void OpenCatalog(NorreVo.Shelf.ShelfListItem target)
        {
            this.CloseShelfOverlay();
            this.shelf = target;
            this.ShelfTitle.Text = target.Name;
            this.ShelfScreen.Visibility = Visibility.Collapsed;
            this.CatalogScreen.Visibility = Visibility.Visible;
            this.LoadCatalog();
        }

        private void LoadCatalog()
        {
            // The previous catalog is torn down before scanning, and this scan may use the cache,
            // unlike UpdateShelf.
            this.ClearCatalog();
            this.ScanShelf(this.shelf, true, this.CatalogLoaded);
        }

        private void CatalogLoaded(NorreVo.Shelf.ShelfListItem target, BookManager newManager)
        {
            // EndWait runs first so the screens are enabled on every path. If the user left or
            // switched shelves during the scan, shelf no longer matches target and the result is
            // dropped.
            this.EndWait();
            if (target != this.shelf)
            {
                return;
            }
            if (newManager.ErrorOccurred)
            {
                MessageBox.Show(this, newManager.ErrorMes, Res.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                // A failed scan returns to the shelf screen and leaves manager null.
                this.ShowShelfScreen();
                return;
            }

            this.manager = newManager;
            // Filter values are set on the manager before the handler is hooked and the items
            // filled, so the very first view is already filtered.
            this.manager.FilterMaskBits = this.ComposeMaskBits();
            this.manager.FilterSearchWord = this.SearchBox.Text;
            this.viewSource.Filter += this.manager.FilterEventHandler;
            this.items.ReplaceRange(this.manager.AllFileList);
            // Boxes are not counted as books.
            target.BookCount = this.manager.AllFileList.Count(i => !i.IsBox);

            this.RestoreCatalogState();
            this.SaveShelfList();
        }

        private void ClearCatalog()
        {
            // Pending thumbnail requests are cancelled and the balloon is removed before the
            // manager goes away.
            this.HideBookInfo();
            this.loader.Cancel();
            if (this.manager != null)
            {
                // The handler is unhooked before Dispose so the view never filters with a disposed
                // manager.
                this.viewSource.Filter -= this.manager.FilterEventHandler;
                this.manager.Dispose();
                this.manager = null;
            }
            this.items.Clear();
            this.folderListReady = false;
            this.authorListReady = false;
            this.FolderList.Visibility = Visibility.Collapsed;
            this.AuthorList.Visibility = Visibility.Collapsed;
            this.BoxHeader.Visibility = Visibility.Collapsed;
        }

        private void ShelvesButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.manager != null)
            {
                // State is saved only while a catalog is loaded, because SaveCatalogState needs
                // both shelf and manager.
                this.SaveCatalogState();
            }
            this.ShowShelfScreen();
        }

        private void ShowShelfScreen()
        {
            // ClearCatalog runs before shelf is cleared, and the list is saved so the state
            // written by the caller is stored.
            this.ClearCatalog();
            this.shelf = null;
            this.CatalogScreen.Visibility = Visibility.Collapsed;
            this.ShelfScreen.Visibility = Visibility.Visible;
            this.SaveShelfList();
        }

        // 本棚の状態を覚える
        private void SaveCatalogState()
        {
            // Needs shelf and manager to be non-null.
            this.shelf.ViewMode = this.viewMode;

            CatalogItem selected = this.CatalogList.SelectedItem as CatalogItem;
            this.shelf.LastSelectedItem = selected != null ? selected.Uri.LocalPath : null;

            // The folder is stored only when the folder list was built and has a selection, so a
            // folder saved earlier survives a session in which folder mode was never opened. The
            // author is stored whenever its list was built, even if nothing is selected.
            if (this.folderListReady && this.FolderList.SelectedItem != null)
            {
                this.shelf.LastSelectedFolder = this.FolderList.SelectedItem;
            }
            if (this.authorListReady)
            {
                this.shelf.LastSelectedAuthor = this.AuthorList.SelectedItem;
            }

            // A box name is kept only in box mode; any other mode stores null.
            BookFileInfo box = this.viewMode == ViewMode.Box ? this.manager.FilterBox : null;
            this.shelf.LastSelectedBox = box != null ? box.FileName : null;

            this.shelf.ScrollPercent = this.GetScrollPercent();
        }

        // 覚えていた状態に戻す
        private void RestoreCatalogState()
        {
            // The sort is restored before the mode, so the lookups of the saved item below already
            // run against the sorted view.
            this.restoring = true;
            this.SortCombo.SelectedIndex = (int)this.shelf.SortMode;
            this.restoring = false;
            this.ApplySort();

            switch (this.shelf.ViewMode)
            {
                case ViewMode.Folder:
                    // Entering folder mode for the first time selects the top folder through
                    // FolderChanged. The saved folder then replaces that choice when it has a Uri.
                    this.SetViewMode(ViewMode.Folder);
                    if (this.shelf.LastSelectedFolder != null && this.shelf.LastSelectedFolder.Uri != null)
                    {
                        this.FolderList.SelectedItem = this.shelf.LastSelectedFolder.Uri;
                    }
                    break;

                case ViewMode.Author:
                    this.SetViewMode(ViewMode.Author);
                    if (this.shelf.LastSelectedAuthor != null)
                    {
                        this.AuthorList.SelectedItem = this.shelf.LastSelectedAuthor;
                    }
                    break;

                case ViewMode.Box:
                    // Box mode is restored by going to all books first, so OpenBox records AllBook
                    // as the mode to return to. If no box with the saved name exists, the catalog
                    // stays in all-books mode.
                    this.SetViewMode(ViewMode.AllBook);
                    CatalogItem box = this.manager.AllFileList.FirstOrDefault(i => i.IsBox && i.FileName == this.shelf.LastSelectedBox);
                    if (box != null)
                    {
                        this.OpenBox(box);
                    }
                    break;

                default:
                    this.SetViewMode(ViewMode.AllBook);
                    break;
            }

            string path = this.shelf.LastSelectedItem;
            if (path != null)
            {
                // The saved item is searched for in the filtered view, so an item now hidden by a
                // filter or by the current mode is not selected.
                CatalogItem item = this.viewSource.View.Cast<CatalogItem>().FirstOrDefault(i => i.Uri.LocalPath == path);
                if (item != null)
                {
                    this.CatalogList.SelectedItem = item;
                }
            }

            double percent = this.shelf.ScrollPercent;
            // Scrolling waits until ContextIdle so layout has produced the extent and viewport
            // that ScrollToPercent needs.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => this.ScrollToPercent(percent)));
        }

        #endregion

        #region カタログ画面: 表示モード・並べ替え・大きさ・絞り込み

        private void SetViewMode(ViewMode mode)
        {
            if (this.manager == null)
            {
                return;
            }

            // Any mode other than Box drops the box filter. OpenBox sets FilterBox before calling
            // here with Box, so it is kept.
            if (mode != ViewMode.Box)
            {
                this.manager.FilterBox = null;
            }
            this.viewMode = mode;

            // The all-books radio stays checked inside a box, because a box is reached from the
            // full list.
            this.AllBookRadio.IsChecked = mode == ViewMode.AllBook || mode == ViewMode.Box;
            this.FolderRadio.IsChecked = mode == ViewMode.Folder;
            this.AuthorRadio.IsChecked = mode == ViewMode.Author;
            this.FolderList.Visibility = mode == ViewMode.Folder ? Visibility.Visible : Visibility.Collapsed;
            this.AuthorList.Visibility = mode == ViewMode.Author ? Visibility.Visible : Visibility.Collapsed;
            this.BoxHeader.Visibility = mode == ViewMode.Box ? Visibility.Visible : Visibility.Collapsed;

            switch (mode)
            {
                case ViewMode.Folder:
                    this.manager.FilterMode = BookManager.FilterModes.Folder;
                    if (!this.folderListReady)
                    {
                        // 最上位のフォルダが FolderChanged で選ばれる
                        this.folderListReady = true;
                        // Init causes FolderChanged, which sets FilterFolder. On later entries the
                        // folder that is still selected is applied again.
                        this.FolderList.Init(this.shelf.Uri.Uri, this.manager.FolderList, true);
                    }
                    else
                    {
                        this.manager.FilterFolder = this.FolderList.SelectedItem.LocalPath;
                    }
                    break;

                case ViewMode.Author:
                    this.manager.FilterMode = BookManager.FilterModes.Author;
                    if (!this.authorListReady)
                    {
                        // 先頭の著者が SelectionChanged で選ばれる
                        this.authorListReady = true;
                        // Init causes SelectionChanged for the first author. Later entries
                        // re-apply the selected author only when there is one.
                        this.AuthorList.Init(this.manager.AuthorInfoList, true);
                    }
                    else if (this.AuthorList.SelectedItem != null)
                    {
                        this.manager.FilterAuthor = this.AuthorList.SelectedItem;
                    }
                    break;

                // All-books and box modes both use no mode filter, and the box contents are
                // limited by FilterBox instead.
                default:
                    // 全ての本、ボックスの中（FilterBox で絞る）
                    this.manager.FilterMode = BookManager.FilterModes.None;
                    break;
            }

            // The size level is stored per mode, so it is applied again after every mode change
            // before the view refreshes.
            this.ApplyItemSize();
            this.RefreshView();
        }

        private void ViewModeRadio_Click(object sender, RoutedEventArgs e)
        {
            // Any sender other than the folder and author radios means all books, so clicking that
            // radio inside a box also leaves the box.
            if (sender == this.FolderRadio)
            {
                this.SetViewMode(ViewMode.Folder);
            }
            else if (sender == this.AuthorRadio)
            {
                this.SetViewMode(ViewMode.Author);
            }
            else
            {
                this.SetViewMode(ViewMode.AllBook);
            }
        }

        private void FolderList_FolderChanged(Uri uri)
        {
            // A null uri is ignored, and the current folder filter stays in place.
            if (this.manager == null || uri == null)
            {
                return;
            }
            this.manager.FilterMode = BookManager.FilterModes.Folder;
            this.manager.FilterFolder = uri.LocalPath;
            this.RefreshView();
        }

        private void AuthorList_SelectionChanged(string author)
        {
            if (this.manager == null)
            {
                return;
            }
            this.manager.FilterMode = BookManager.FilterModes.Author;
            this.manager.FilterAuthor = author;
            this.RefreshView();
        }

        // ボックスを開く
        private void OpenBox(CatalogItem box)
        {
            // Only real boxes are opened.
            if (this.manager == null || box == null || !box.IsBox)
            {
                return;
            }
            // The mode is recorded only when coming from outside a box, so a nested open still
            // returns to the outer mode.
            if (this.viewMode != ViewMode.Box)
            {
                this.modeBeforeBox = this.viewMode;
            }
            this.manager.FilterBox = box;
            this.BoxTitle.Text = box.FileName;
            this.SetViewMode(ViewMode.Box);
        }

        // ボックスから出る
        private void LeaveBoxButton_Click(object sender, RoutedEventArgs e)
        {
            // The box is read before SetViewMode clears FilterBox, then selected again so the user
            // lands on the box just left.
            BookFileInfo box = this.manager != null ? this.manager.FilterBox : null;
            this.SetViewMode(this.modeBeforeBox);
            if (box != null)
            {
                this.CatalogList.SelectedItem = box;
            }
        }

        private void CatalogList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks that hit an item container count, not empty space or the
            // scrollbar. Only boxes open here; books are started from the balloon.
            if (!(ItemsControl.ContainerFromElement(this.CatalogList, e.OriginalSource as DependencyObject) is ListBoxItem))
            {
                return;
            }
            CatalogItem item = this.CatalogList.SelectedItem as CatalogItem;
            if (item != null && item.IsBox)
            {
                this.OpenBox(item);
            }
        }

        private void SortCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.restoring || this.manager == null || this.SortCombo.SelectedIndex < 0)
            {
                return;
            }
            // The combo index is cast straight to SortMode, so the combo items must follow the
            // enum order.
            this.shelf.SortMode = (SortMode)this.SortCombo.SelectedIndex;
            this.ApplySort();
        }

        // 並べ替え。ボックスの表紙も並べ方に合わせる
        private void ApplySort()
        {
            SortMode mode = this.shelf.SortMode;
            // Box covers are brought in line with the new order before the view is sorted.
            foreach (CatalogItem box in this.manager.AllFileList.Where(i => i.IsBox))
            {
                box.UpdateBox(mode);
            }

            // DeferRefresh batches the clear and the adds into a single refresh when it is
            // disposed.
            using (this.viewSource.DeferRefresh())
            {
                var sorts = this.viewSource.SortDescriptions;
                sorts.Clear();
                if (mode == SortMode.AddedDate)
                {
                    sorts.Add(new SortDescription("SortKey_AddedDate", ListSortDirection.Descending));
                }
                else if (mode == SortMode.ReadedDate)
                {
                    sorts.Add(new SortDescription("SortKey_ReadedDate", ListSortDirection.Descending));
                }
                // Date modes sort newest first and then by the normal key as a tie-breaker, so two
                // books added on the same date keep their normal order. Every other mode sorts by
                // the normal key alone.
                sorts.Add(new SortDescription("SortKey_Normal", ListSortDirection.Ascending));
            }
            this.AfterRefresh();
        }

        private int ItemSizeLevel
        {
            get
            {
                // Each view mode keeps its own size level in the shelf item. Reads and writes
                // therefore need shelf to be non-null.
                switch (this.viewMode)
                {
                    case ViewMode.Folder: return this.shelf.ItemSizeLevel_Folder;
                    case ViewMode.Author: return this.shelf.ItemSizeLevel_Author;
                    case ViewMode.Box: return this.shelf.ItemSizeLevel_InBox;
                    default: return this.shelf.ItemSizeLevel_AllBook;
                }
            }
            set
            {
                switch (this.viewMode)
                {
                    case ViewMode.Folder: this.shelf.ItemSizeLevel_Folder = value; break;
                    case ViewMode.Author: this.shelf.ItemSizeLevel_Author = value; break;
                    case ViewMode.Box: this.shelf.ItemSizeLevel_InBox = value; break;
                    default: this.shelf.ItemSizeLevel_AllBook = value; break;
                }
            }
        }

        private void SizeRadio_Click(object sender, RoutedEventArgs e)
        {
            if (this.shelf == null)
            {
                return;
            }
            // The radio's Tag must be a string holding an integer. Tag "2" stores level 2, which
            // ApplyItemSize shows as the large size.
            this.ItemSizeLevel = int.Parse((string)((FrameworkElement)sender).Tag);
            this.ApplyItemSize();
        }

        // 表示モードの大きさの段階をパネルとサムネイルに反映する
        private void ApplyItemSize()
        {
            // Does nothing until a shelf is open.
            if (this.shelf == null)
            {
                return;
            }

            // The stored level is clamped without being written back: 5 becomes 2 and -1 becomes
            // 0, so ItemSizes is never indexed out of range.
            int level = Math.Max(0, Math.Min(ItemSizes.Length - 1, this.ItemSizeLevel));
            this.SizeSmallRadio.IsChecked = level == 0;
            this.SizeMiddleRadio.IsChecked = level == 1;
            this.SizeLargeRadio.IsChecked = level == 2;

            // The thumbnail size enum is taken by value from the same level, and its order matches
            // the small, middle and large sizes.
            this.loader.ThumbSize = (ThumbSize)level;
            if (this.panel != null)
            {
                // The panel gets the size both as ItemSize and as separate width and height, and
                // then it is re-measured.
                Size size = ItemSizes[level];
                this.panel.ItemSize = size;
                this.panel.ItemWidth = size.Width;
                this.panel.ItemHeight = size.Height;
                this.panel.InvalidateMeasure();
            }
            this.AfterRefresh();
        }

        private void Filter_MaskBitsChanged(uint bits)
        {
            if (this.manager == null)
            {
                return;
            }
            // The bits argument is not used; the mask is rebuilt from all three filters.
            this.manager.FilterMaskBits = this.ComposeMaskBits();
            this.RefreshView();
        }

        private BookFileInfo.MaskBit ComposeMaskBits()
        {
            // Label bits stay in the low byte, status bits are shifted by 8 and rating bits by 16,
            // since shifts bind tighter than OR. Label 0x3, status 0x1 and rating 0x4 give 0x3 |
            // 0x100 | 0x40000 = 0x40103.
            return (BookFileInfo.MaskBit)(this.LabelFilter.MaskBits | this.StatusFilter.MaskBits << 8 | this.RatingFilter.MaskBits << 16);
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.manager == null)
            {
                return;
            }
            // Every change of text filters again at once.
            this.manager.FilterSearchWord = this.SearchBox.Text;
            this.RefreshView();
        }

        private void RefreshView()
        {
            // Refresh runs the manager's filter again over all items, then the balloon and
            // thumbnails follow.
            this.viewSource.View.Refresh();
            this.AfterRefresh();
        }

        // 並びが変わった後: 吹き出しの位置を合わせ、見えている本のサムネイルを読む
        private void AfterRefresh()
        {
            // The balloon is placed again only while it is inserted, because its item's position
            // may have changed.
            if (this.panel != null && this.panel.InsertControl != null)
            {
                this.PlaceBookInfo();
            }
            // Thumbnails wait until ContextIdle, when the panel has realised containers for the
            // new order.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(this.LoadVisibleThumbnails));
        }

        #endregion

        #region カタログ画面: 一覧・スクロール・サムネイル

        private void CatalogPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The items panel exists only once the list template has loaded, and it is kept for
            // all layout and scroll work.
            this.panel = (PartableWrapPanel)sender;

            // 吹き出しの置き場所をパネルと同じ原点・幅にする（縦スクロールバーは常に表示）
            Point origin = this.panel.TranslatePoint(new Point(), this.CatalogList);
            // The right margin adds the scrollbar width so the host is as wide as the panel. For a
            // panel origin of (2,2) and a 17-pixel scrollbar, the margin is 2,2,19,2.
            this.balloonHost.Margin = new Thickness(origin.X, origin.Y, origin.X + SystemParameters.VerticalScrollBarWidth, origin.Y);

            this.ApplyItemSize();
        }

        private void CatalogList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Every scroll queues thumbnails for the items now realised.
            this.LoadVisibleThumbnails();
        }

        // 実体のある（見えている）アイテムのサムネイルを読む
        private void LoadVisibleThumbnails()
        {
            // Earlier requests are cancelled first, so only the current children stay queued.
            // Children that are not item containers yield null and are skipped.
            if (this.panel == null || this.manager == null)
            {
                return;
            }

            this.loader.Cancel();
            foreach (UIElement child in this.panel.Children)
            {
                CatalogItem item = this.CatalogList.ItemContainerGenerator.ItemFromContainer(child) as CatalogItem;
                if (item != null)
                {
                    this.loader.Add(item);
                }
            }
        }

        private double GetScrollPercent()
        {
            if (this.panel == null)
            {
                return 0;
            }
            // With an extent of 2000, a viewport of 500 and an offset of 750, the scrollable range
            // is 1500 and the result is 50. A list that fits the viewport gives 0.
            double scrollable = this.panel.ExtentHeight - this.panel.ViewportHeight;
            return scrollable > 0 ? this.panel.VerticalOffset / scrollable * 100 : 0;
        }

        private void ScrollToPercent(double percent)
        {
            if (this.panel == null)
            {
                return;
            }
            // Reverses GetScrollPercent: 50 percent of a 3000 scrollable range scrolls to 1500. A
            // percentage keeps the position when the item size changes the extent.
            double scrollable = this.panel.ExtentHeight - this.panel.ViewportHeight;
            this.panel.SetVerticalOffset(scrollable * percent / 100);
        }

        #endregion

        #region カタログ画面: 本の情報

        private void CatalogList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.CatalogList.SelectedItem is CatalogItem && this.panel != null)
            {
                this.PlaceBookInfo();
                this.bookInfo.Show();
                // The scroll check waits until layout has opened the gap for the balloon, so its
                // bottom edge is known.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(this.ScrollToBookInfo));
            }
            else
            {
                this.HideBookInfo();
            }
        }

        // 選ばれた本の下に吹き出しを差し込む
        private void PlaceBookInfo()
        {
            // Without a selected CatalogItem, the balloon is removed instead.
            CatalogItem item = this.CatalogList.SelectedItem as CatalogItem;
            if (item == null)
            {
                this.HideBookInfo();
                return;
            }

            // The external viewer option is offered only when a viewer path is configured.
            this.bookInfo.UseExtarnalViewer = !string.IsNullOrEmpty(Config.nv.ExternalViewerPath);
            this.bookInfo.Item = item;

            // 吹き出しのしっぽを選ばれた本の真下に
            Thickness tail = this.bookInfo.BalloonTail.Margin;
            // The tail is centred under the selected item and clamped at 0. A centre at 240 with a
            // 20-wide tail gives 230, while a centre at 5 gives -5, which becomes 0.
            double left = this.panel.CalcBalloonHorizontalPosition(this.CatalogList.SelectedIndex) - this.bookInfo.BalloonTail.Data.Bounds.Width / 2;
            this.bookInfo.BalloonTail.Margin = new Thickness(Math.Max(0, left), tail.Top, tail.Right, tail.Bottom);

            this.panel.InsertControl = this.bookInfo;
            // Setting InsertControl and re-measuring makes the panel open a gap below the item's
            // row.
            this.panel.InvalidateMeasure();
        }

        private void HideBookInfo()
        {
            // The panel loses the insert and is re-measured, so the gap closes.
            this.bookInfo.Hide();
            if (this.panel != null)
            {
                this.panel.InsertControl = null;
                this.panel.InvalidateMeasure();
            }
        }

        // 吹き出しの高さが決まったらパネルに場所を空け直させる
        private void BookInfo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A new height, for example after the item changes, means the gap must be measured
            // again.
            if (this.panel != null && this.panel.InsertControl != null)
            {
                this.panel.InvalidateMeasure();
            }
        }

        // 吹き出しの下端が見えるまでスクロールする
        private void ScrollToBookInfo()
        {
            // Only runs while the balloon is inserted.
            if (this.panel == null || this.panel.InsertControl == null)
            {
                return;
            }
            if (this.panel.IsBalloonInViewport != PartableWrapPanel.IntersectType.Full)
            {
                double offset = this.panel.CalcBalloonBottomScrollOffset();
                // Scrolling happens only downward to reveal the bottom. A balloon cut off at the
                // top is left as it is.
                if (offset > this.panel.VerticalOffset)
                {
                    this.panel.SetVerticalOffset(offset);
                }
            }
        }

        // 吹き出しの上のホイールも一覧をスクロールする
        private void BalloonHost_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The host lies over the list, so the wheel is forwarded to the panel and marked
            // handled.
            if (this.panel == null)
            {
                return;
            }
            if (e.Delta > 0)
            {
                this.panel.MouseWheelUp();
            }
            else
            {
                this.panel.MouseWheelDown();
            }
            e.Handled = true;
        }

        private void BookInfo_Boxed(CatalogItem item, bool boxing)
        {
            SortMode mode = this.shelf.SortMode;
            // Boxing returns the item to select afterwards, and the box holding the item, if any,
            // gets its cover rebuilt for the current order.
            CatalogItem select = item.Boxing(boxing, mode);
            CatalogItem box = item.GetBox() as CatalogItem;
            if (box != null)
            {
                box.UpdateBox(mode);
            }

            // The view is refreshed before selecting, so the chosen item is already in the
            // filtered list.
            this.RefreshView();

            // ボックスの中ではその本のまま、外ではボックスか先頭の本を選ぶ
            this.CatalogList.SelectedItem = (this.viewMode == ViewMode.Box || select == null) ? item : select;
            if (this.CatalogList.SelectedItem != null)
            {
                // The balloon is placed again for the new selection.
                this.PlaceBookInfo();
            }
        }

        private void StartExternalViewer(Uri uri)
        {
            try
            {
                // The path is quoted so spaces do not split it into several arguments. The
                // returned Process is disposed at once, and the null check covers a start that
                // returns no process.
                Process.Start(new ProcessStartInfo(Config.nv.ExternalViewerPath, "\"" + uri.LocalPath + "\""))?.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure to start is shown as a message and nothing else changes.
                MessageBox.Show(this, ex.Message, Res.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 選ばれた本をページビューアで開く。前後の本は今の並びの本（ボックスを除く）
        /// </summary>
        private void OpenViewer(bool fromStart, BookDBEntry db)
        {
            // Only a book currently in the balloon can be opened.
            CatalogItem current = this.bookInfo.Item;
            if (current == null || current.IsBox)
            {
                return;
            }

            // The viewer's previous and next books follow the current view order without boxes. If
            // the current book is not in that list, it is opened as a single-book list.
            List<CatalogItem> books = this.viewSource.View.Cast<CatalogItem>().Where(i => !i.IsBox).ToList();
            int index = books.IndexOf(current);
            if (index < 0)
            {
                books = new List<CatalogItem> { current };
                index = 0;
            }

            var viewer = new PageViewer.PageViewMainWindow { Owner = this };
            // When the viewer changes a cover, the item is queued on the loader again and the
            // balloon is updated.
            viewer.CoverChanged = item =>
            {
                item.SourceEnabled = false;
                this.loader.Add(item);
                this.bookInfo.Update();
            };
            viewer.Closed += (s, e) => this.ViewerClosed(books);
            // Starting from the beginning opens at page 0, and continuing uses the stored
            // bookmark.
            viewer.Open(books, index, fromStart ? 0 : db.Bookmark);
            viewer.Show();
        }

        // 読み終わったら本とボックスの表示を更新する
        private void ViewerClosed(List<CatalogItem> books)
        {
            // Each book handed to the viewer is updated even if the catalog was closed in the
            // meantime.
            foreach (var book in books)
            {
                book.Update();
            }
            if (this.manager == null)
            {
                return;
            }

            // Box covers and the view are refreshed only while a catalog is loaded, since reading
            // can change read dates and the order.
            foreach (CatalogItem box in this.manager.AllFileList.Where(i => i.IsBox))
            {
                box.UpdateBox(this.shelf.SortMode);
            }
            this.RefreshView();
            // The balloon is updated only while it is shown.
            if (this.panel != null && this.panel.InsertControl != null)
            {
                this.bookInfo.Update();
            }
        }

        #endregion
    }
}
