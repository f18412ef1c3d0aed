/*
 * Shows the details of one catalog item: setting Item fills the thumbnail, author, title, status,
 * location, date and size, and switches buttons by whether the item is a box, a box member or a
 * plain entry. The read buttons do not open anything themselves. Each locks operations through
 * OperationLocked, checks on a background task that the file or folder still exists, then back on
 * the UI thread shows an error or raises Started, Continued or StartedEx, and unlocks. Box buttons
 * pass the item to Boxed or BoxExtracted. OperationLocked is called unconditionally, so it must be
 * assigned before any read or open-folder action runs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using Common;

namespace CatalogViewer
{
    /// <summary>
    /// BookInfoControl.xaml の相互作用ロジック
    /// </summary>
    public partial class BookInfoControl : UserControl
    {
        Uri _uri;
        BookDBEntry _db;
        /// <summary>
        /// Kept so SetItem can restore the external viewer button after a box item hid it.
        /// </summary>
        bool _exViewer;
        CatalogItem _item;

        public Uri Uri
        {
            get { return this._uri; }
            set { SetUri(value); }
        }

        public BookDBEntry BookEntry
        {
            get { return this._db; }
            set { SetDB(value); }
        }

        public bool UseExtarnalViewer
        {
            get { return false; }
            set { SetExViewer(value); }
        }

        /// <summary>
        /// Only the setter does anything: a null or empty value leaves the date set by SetDB in
        /// place, while a non-empty one replaces it.
        /// </summary>
        public string IssueDate
        {
            get { return null; }
            set
            {
                if (value != null && value.Length > 0)
                {
                    this.FileDate.Text = "発行日 " + value;
                }
            }
        }

        public CatalogItem Item
        {
            get { return this._item; }
            set { SetItem(value); }
        }

        public BookInfoControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A null item clears the texts and the entry, which disables the whole control via SetDB,
        /// but leaves the image and the button visibility as they were.
        /// </summary>
        private void SetItem(CatalogItem item)
        {
            _item = item;
            if (item == null)
            {
                this.Author.Text = null;
                this.Title.Text = null;
                this.State.Text = null;

                this.Uri = null;
                this.BookEntry = null;
                this.IssueDate = null;
                return;
            }
            // Shown for every item here and hidden again below when the item is a box.
            this.StartButton.Visibility = System.Windows.Visibility.Visible;

            string id = item.DBEntry.ID;

            // The custom thumbnail folder wins over the standard one; for an ID "abc" the custom
            // "abc-L.jpg" is tried first, then the same name in the standard folder.
            string p = Config.v.CustomThumbnailDirectoryPath + @"\" + id + "-L.jpg";

            if (!File.Exists(p))
            {
                p = Config.v.ThumbnailDirectoryPath + @"\" + id + "-L.jpg";
            }

            // The Absolute kind requires the configured folders to give an absolute path.
            var uri = new Uri(p, UriKind.Absolute);
            bool need = true;

            // The image is reloaded only when the displayed bitmap came from a different URI.
            if (null != this.Image.Source)
            {
                var bitmap = this.Image.Source as BitmapImage;
                if (null != bitmap)
                {
                    if (bitmap.UriSource.Equals(uri))
                    {
                        need = false;
                    }
                }
            }

            if (need)
            {
                if (File.Exists(p))
                {
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    // OnLoad reads the whole file during EndInit so the file is not held open,
                    // IgnoreImageCache makes WPF read from disk instead of reusing a cached decode
                    // of the same URI, and Freeze makes the bitmap immutable.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bi.UriSource = uri;
                    bi.EndInit();
                    bi.Freeze();

                    this.Image.Source = bi;
                }
                else
                {
                    this.Image.Source = null;
                }
            }



            this.Author.Text = item.Author;
            this.Title.Text = item.Title;
            this.State.Text = item.Status;
            // Order matters: BookEntry runs SetDB, which writes the date, the size and the
            // Continue button; IssueDate can then replace the date, and the folder label and box
            // branch below override the size text and buttons.
            this.Uri = item.Uri;
            this.BookEntry = item.DBEntry;
            this.IssueDate = item.IssueDate;

            // Folder items show the folder label instead of the byte size written by SetDB just
            // above.
            if (item.isFolder == true)
            {
                this.FileSize.Text = NorreVo.Properties.Resources.Folder;
            }

            // シリーズ関係
            if (item.IsBox == true)
            {
                this.SeriesBorder.Visibility = System.Windows.Visibility.Visible;
                this.State.Visibility = System.Windows.Visibility.Visible;
                this.BoxingButton.Visibility = System.Windows.Visibility.Visible;
                this.ExtractBoxButton.Visibility = System.Windows.Visibility.Visible;
                this.FileProperty.Visibility = Visibility.Hidden;
                this.OpenFolderButton.Visibility = Visibility.Hidden;
                this.URI.Visibility = Visibility.Hidden;
                this.State.Text = "";
                this.Series.Text = "📦 解除";

                this.ContinueButton.Visibility = Visibility.Hidden;
                this.StartButton.Visibility = Visibility.Hidden;
                this.StartExViewer.Visibility = Visibility.Hidden;
            }
            else
            {
                this.State.Visibility = System.Windows.Visibility.Visible;
                this.FileProperty.Visibility = Visibility.Visible;
                this.OpenFolderButton.Visibility = Visibility.Visible;
                this.UnboxingButton.Visibility = Visibility.Hidden;
                this.ExtractBoxButton.Visibility = Visibility.Hidden;
                this.URI.Visibility = Visibility.Visible;
                // Reapplies the stored external viewer flag, since a previous box item hid that
                // button.
                this.SetExViewer(this._exViewer);

                if (item.IsBoxMember == true)
                {
                    this.SeriesBorder.Visibility = System.Windows.Visibility.Visible;
                    this.BoxingButton.Visibility = System.Windows.Visibility.Visible;
                    // Only the tuple's second value is shown next to the box symbol.
                    var t = item.BoxFraction;
                    this.Series.Text = string.Format("📦 {0}", t.Item2);

                }
                else
                {
                    this.SeriesBorder.Visibility = System.Windows.Visibility.Hidden;
                    this.BoxingButton.Visibility = System.Windows.Visibility.Hidden;
                }
            }

        }

        /// <summary>
        /// The next SetItem or Update shows these again if the item calls for it.
        /// </summary>
        public void HideBoxingButton()
        {
            this.SeriesBorder.Visibility = System.Windows.Visibility.Hidden;
            this.BoxingButton.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Reapplies the current item, picking up changes made to it since it was set.
        /// </summary>
        public void Update()
        {
            SetItem(this.Item);
        }

        /// <summary>
        /// A collapsed element cannot take keyboard focus, so focusing is queued on the dispatcher
        /// to run after the visibility change. Continue gets focus when shown, otherwise Start.
        /// </summary>
        public void Show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
            if (ContinueButton.Visibility == System.Windows.Visibility.Visible)
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    System.Windows.Input.Keyboard.Focus(ContinueButton);
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    System.Windows.Input.Keyboard.Focus(StartButton);
                }));
            }
        }

        public void Hide()
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        public Action<Uri, BookDBEntry> Started;
        public Action<Uri> StartedEx;
        public Action<Uri, BookDBEntry> Continued;
        public Action<bool> OperationLocked;
        public Action<CatalogItem,bool> Boxed;
        public Action<CatalogItem> BoxExtracted;

        private void SetUri(Uri u)
        {
            if (u == null)
            {
                this._uri = null;
                this.URI.Text = null;
                return;
            }

            this._uri = u;
            this.URI.Text = System.Uri.UnescapeDataString(u.AbsoluteUri);
        }

        /// <summary>
        /// A null entry disables the whole control, including all its buttons.
        /// </summary>
        private void SetDB(BookDBEntry db)
        {
            this._db = db;

            if (db == null)
            {
                this.IsEnabled = false;
                return;
            }

            this.IsEnabled = true;

            this.FileDate.Text = db.LastModified.ToString();

            // Sizes use binary units with at most one decimal: 1,572,864 bytes gives "1.5 MiB",
            // and exactly 1024 bytes gives "1 KiB" because "#.#" drops a zero fraction.
            if (db.FileSize >= 1073741824L)
            {
                this.FileSize.Text = ((double)db.FileSize / 1024 / 1024 / 1024).ToString("#.#") + " GiB";
            }
            else if (db.FileSize >= 1048576L)
            {
                this.FileSize.Text = ((double)db.FileSize / 1024 / 1024).ToString("#.#") + " MiB";
            }
            else if (db.FileSize >= 1024)
            {
                this.FileSize.Text = ((double)db.FileSize / 1024).ToString("#.#") + " KiB";
            }
            else
            {
                this.FileSize.Text = db.FileSize.ToString() + " B";
            }

            
            bool enablecontinue = false;
            // A zero bookmark never offers Continue. With 100 total pages, bookmark 97 offers
            // Continue (97 + 2 = 99 < 100), while 98 does not (98 + 2 = 100).
            if (db.Bookmark != 0)
            {
                enablecontinue = true;
                if (db.Bookmark + 2 >= db.TotalPages)
                {
                    // 最後のページだったら"続き"を無効にして"最初から"にする
                    enablecontinue = false;
                }
            }

            this.SetContinue(enablecontinue);
        }

        private void SetExViewer(bool enable)
        {
            this._exViewer = enable;
            if (enable == true)
            {
                this.StartExViewer.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.StartExViewer.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void SetContinue(bool enable)
        {
            if (enable == true)
            {
                this.ContinueButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.ContinueButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

		/// <summary>
		/// Opens Explorer with the entry selected in its folder. The existence check and process
		/// start run off the UI thread; the continuation runs on the UI thread, so it can show the
		/// message box and unlock.
		/// </summary>
		private void OpenFolder(object sender, RoutedEventArgs e)
		{
            this.OperationLocked(true);            

            var ok = false;
            Task.Factory.StartNew(() =>
            {
                if (this.FileExistCheck(_uri) == true)
                {
                    string arg = "/select,";
                    arg += "\"";
                    arg += _uri.LocalPath;
                    arg += "\"";
                    System.Diagnostics.Process.Start("EXPLORER.EXE", arg);
                    ok = true;
                }
            }).ContinueWith((x) =>
            {
                // ok is written in the task and read only after it has finished. If the check or
                // Process.Start throws, ok stays false, so the not-found error is shown and the
                // lock is still released.
                if (!ok) { ShowError(); }
                this.OperationLocked(false);
            }, TaskScheduler.FromCurrentSynchronizationContext());
		}
        
       

        /// <summary>
        /// The external viewer takes priority when its button is shown; otherwise Continue is used
        /// when visible or forced, else Start. It must be called on the UI thread, because the
        /// handlers capture the current synchronization context for their continuations.
        /// </summary>
        public void StartOrContinue(bool force_continue = false)
        {
            if (this.StartExViewer.Visibility == System.Windows.Visibility.Visible)
            {
                this.StartExViewer_Click(null, null);
                return;
            }

            if ((this.ContinueButton.Visibility == System.Windows.Visibility.Visible)
                || force_continue == true)
            {
                // 続きから読む
                this.ContinueButton_Click(null, null);
            }
            else
            {
                // 最初から読む
                this.StartButton_Click(null, null);
            }
            
        }

        private void StartExViewer_Click(object sender, RoutedEventArgs e)
        {
            this.OperationLocked(true);
            
            var ok = false;
            Task.Factory.StartNew(() => {
                if (this.FileExistCheck(_uri) == true)
                {
                    ok = true;
                }
            }).ContinueWith((x) => {
                if (!ok) ShowError();
                else if (this.StartedEx != null)
                {
                    this.StartedEx(this._uri);
                }
                this.OperationLocked(false);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// Continued is raised only when an entry is set; without one nothing opens, but the lock
        /// is still released.
        /// </summary>
        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            this.OperationLocked(true);
            
            var ok = false;
            Task.Factory.StartNew(() => {
                if (this.FileExistCheck(_uri) == true)
                {
                    ok = true;
                }
            }).ContinueWith((x) => {
                if (!ok) ShowError();
                else if (this.Continued != null && _db != null)
                {
                    this.Continued(this._uri, this._db);
                }
                this.OperationLocked(false);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Same flow as Continue, except that Started is raised so reading begins from the start.
        /// </summary>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            this.OperationLocked(true);
            

            var ok = false;
            Task.Factory.StartNew(() => {
                if (this.FileExistCheck(_uri) == true)
                {
                    ok = true;

                }
            }).ContinueWith((x) => {
                if (!ok) ShowError();
                else if (this.Started != null && _db != null)
                {
                    this.Started(this._uri, this._db);
                }
                this.OperationLocked(false);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }


        /// <summary>
        /// Accepts a directory as well, so folder entries pass the check; a null Uri throws inside
        /// the task and is reported as not found.
        /// </summary>
        private bool FileExistCheck(Uri uri)
        {
            if (File.Exists(uri.LocalPath)) return true;
            if (Directory.Exists(uri.LocalPath)) return true;
            return false;
        }

        private void ShowError()
        {
            MessageBox.Show(NorreVo.Properties.Resources.FileNotFound, NorreVo.Properties.Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Requests the opposite of the current state: a box item asks to unbox (false), any other
        /// item asks to box (true). Item must be set.
        /// </summary>
        private void BoxingButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Boxed != null)
            {
                this.Boxed(this.Item, (!this.Item.IsBox));
            }
        }
        /// <summary>
        /// Always requests unboxing for the current item.
        /// </summary>
        private void UnboxingButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Boxed != null)
            {
                this.Boxed(this.Item, false);
            }
            
        }
        /// <summary>
        /// Hands the current item to the subscriber, if any; nothing else changes here.
        /// </summary>
        private void ExtractBoxButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.BoxExtracted != null)
            {
                this.BoxExtracted(this.Item);
            }
        }
    }
}
