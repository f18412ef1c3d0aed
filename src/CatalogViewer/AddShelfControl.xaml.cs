/*
 * Collects a folder and a display name for a new shelf entry, then hands the entry and the chosen
 * group index to whoever subscribed to Completed. Initialize must run first: it creates the fresh
 * AddedItem that the browse, drop and name-edit handlers fill in, and it resets the fields and the
 * group list. The OK button is enabled only while AddedItem has both a non-empty Name and a Uri.
 * Picking or dropping a folder fills an empty name from the path's last segment. OK stamps a new
 * ID and time before passing the item on, while Cancel passes null and 0.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;

using Common;
using Shelf = NorreVo.Shelf;

namespace CatalogViewer
{
	public partial class AddShelfControl : UserControl
	{
        /// <summary>
        /// The entry under construction. Initialize replaces it with a new instance, so an object
        /// already handed to Completed is not touched by later edits.
        /// </summary>
        Shelf.ShelfListItem AddedItem;

        /// <summary>
        /// Not reset by Initialize, so the folder dialog reopens at the last picked folder across
        /// uses of the control.
        /// </summary>
        string lastSelectedFolder;

        public AddShelfControl()
		{
			this.InitializeComponent();
		}


        /// <summary>
        /// AddedItem is replaced before the text boxes are cleared, so any TextChanged raised by
        /// clearing writes into the new item, whose Uri is still null and keeps OK disabled.
        /// </summary>
        public void Initialize(Shelf.ShelfListSet shelfListSet, int selectedGroupIndex)
        {
            AddedItem = new Shelf.ShelfListItem();

            this.ShelfName_Text.Text = "";
            this.AddShelf_FolderPath.Text = "";
            this.AddShelfCnt_OK.IsEnabled = false;

            this.GroupSelector.Items.Clear();

            foreach (var group in shelfListSet.Groups)
            {
                this.GroupSelector.Items.Add(group.Name);
            }

            // A negative index such as -1 for "no group selected" falls back to the first group.
            if (selectedGroupIndex < 0)
            {
                selectedGroupIndex = 0;
            }

            this.GroupSelector.SelectedIndex = selectedGroupIndex;
        }

        /// <summary>
        /// Receives the finished item and its group index on OK, or null and 0 on cancel.
        /// </summary>
        public System.Action<Shelf.ShelfListItem, int> Completed;

        private void FolderRefButton_Click(object sender, RoutedEventArgs e)
		{
            // "フォルダーの参照"ダイアログのインスタンスを作成
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = false;

            // [フォルダーの参照]ダイアログを表示して、
            // [OK]ボタンがクリックされたらフォルダーパスを更新する
            // [キャンセル]ボタンがクリックされたら何もしない
            if (lastSelectedFolder != null)
            {
                dialog.SelectedPath = lastSelectedFolder;
            }

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var path = dialog.SelectedPath;
                lastSelectedFolder = path;

                // The dialog returns an absolute local path, which becomes a file URI here.
                this.AddedItem.Uri = new System.Uri(path);
                AddShelf_FolderPath.Text = path;
                
                AddShelf_FolderPath.Focus();
                AddShelf_FolderPath.Select(AddShelf_FolderPath.Text.Length, 0);

                // Only an empty name is filled in, so a name the user typed survives a new folder
                // pick; picking C:\Books\Comics gives the name "Comics". Setting the text box also
                // runs ShelfName_TextChanged, which writes the same value back.
                if (this.AddedItem.Name == null || this.AddedItem.Name == "")
                {
                    this.AddedItem.Name = System.IO.Path.GetFileName(path);
                    ShelfName_Text.Text = this.AddedItem.Name;
                }

                if (this.AddedItem.Name == null || this.AddedItem.Uri == null || this.AddedItem.Name == "")
                {
                    AddShelfCnt_OK.IsEnabled = false;
                    return;
                }
                else
                {
                    AddShelfCnt_OK.IsEnabled = true;
                }
            }
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Null item signals cancellation to the subscriber.
            this.Completed?.Invoke(null, 0);
        }

        private void AddShelfCnt_OK_Click(object sender, RoutedEventArgs e)
        {
            // ID and timestamp are assigned only at confirmation, so abandoned entries never get
            // them.
            this.AddedItem.ID = Guid.NewGuid();
            this.AddedItem.UpdateDateTime = DateTime.Now;
            this.AddedItem.CheckDrive();

            this.Completed?.Invoke(this.AddedItem, this.GroupSelector.SelectedIndex);
        }

        private void ShelfName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs for typed edits and for the programmatic name fills in the browse and drop
            // handlers alike.
            this.AddedItem.Name = (sender as TextBox).Text;

            if (this.AddedItem.Name == null || this.AddedItem.Uri == null || this.AddedItem.Name == "")
            {
                AddShelfCnt_OK.IsEnabled = false;
                return;
            }
            else
            {
                AddShelfCnt_OK.IsEnabled = true;
            }
        }

        /// <summary>
        /// Only the first dropped path is used, because the loop body ends in a return on its first
        /// pass. A path that is neither an existing file nor a directory leaves the folder text and
        /// Uri as they were, but the name and OK checks still run.
        /// </summary>
        private void AddShelf_FolderPath_Drop(object sender, DragEventArgs e)
        {
            string[] dragDropFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (dragDropFiles != null)
            {
                foreach (string path in dragDropFiles)
                {
                    if (File.Exists(path))
                    {
                        // ファイルだったらそのファイルの場所をFolderPathにセット
                        string folder;
                        // The comparison is exact, so only a lowercase ".lnk" extension is
                        // followed as a shortcut; any other file yields its containing folder.
                        if (System.IO.Path.GetExtension(path) == ".lnk")
                        {
                            // ショートカットならターゲットを使用
                            folder = Utility.GetShortcutTarget(path);
                        }
                        else
                        {
                            folder = System.IO.Path.GetDirectoryName(path);
                        }
                        AddShelf_FolderPath.Text = folder;
                        AddShelf_FolderPath.Focus();
                        AddShelf_FolderPath.Select(AddShelf_FolderPath.Text.Length, 0);
                        AddedItem.Uri = new System.Uri(AddShelf_FolderPath.Text);
                    }
                    else if (Directory.Exists(path))
                    {
                        // If "target.lnk" is among the first two files GetFiles returns, its
                        // target replaces the dropped folder; the counter stops the scan at the
                        // third file, so a later target.lnk is ignored.
                        string folder = path;
					    // 先頭2ファイルまでにターゲットがあればそちらを使う
					    var num = 0;
					    var di = new DirectoryInfo(path);
					    var fs = di.GetFiles();
					    foreach (var f in fs)
					    {
						    if (++num > 2) break;
						    if (System.IO.Path.GetFileName(f.FullName).CompareTo("target.lnk") == 0)
						    {
							    folder = Utility.GetShortcutTarget(f.FullName);
							    break;
						    }
					    }

                        AddShelf_FolderPath.Text = folder;
                        AddShelf_FolderPath.Focus();
                        AddShelf_FolderPath.Select(AddShelf_FolderPath.Text.Length, 0);
                        AddedItem.Uri = new System.Uri(AddShelf_FolderPath.Text);
                    }
                    // 名前が入っていなかったらファイル名を名前に入れる
                    if (this.AddedItem.Name == null || this.AddedItem.Name == "")
                    {
                        // For a path ending in a separator, such as a dropped drive root "D:\",
                        // this yields "", so the name stays empty and OK stays disabled.
                        this.AddedItem.Name = System.IO.Path.GetFileName(AddShelf_FolderPath.Text);
                        ShelfName_Text.Text = this.AddedItem.Name;
                    }

                    // どっちもセットされてたらOKボタン有効
                    if (this.AddedItem.Name == null || this.AddedItem.Uri == null || this.AddedItem.Name == "")
                    {
                        AddShelfCnt_OK.IsEnabled = false;
                        return;
                    }
                    else
                    {
                        AddShelfCnt_OK.IsEnabled = true;
                    }

                    return;

                }

            }
        }

        /// <summary>
        /// Marking the event handled keeps the text box's own drag handling from overriding the
        /// effect, so file drops show Copy and can reach AddShelf_FolderPath_Drop.
        /// </summary>
        private void AddShelf_FolderPath_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }
    }
}
