using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using NorreVo.Shelf;

namespace CatalogViewer
{
    /// <summary>
    /// ShelfInfoControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ShelfInfoControl : UserControl
    {
        private NorreVo.Shelf.ShelfListItem _Item;
        public NorreVo.Shelf.ShelfListItem Item { get { return _Item; } set { _Item = value; Update(); } }
        public Action<NorreVo.Shelf.ShelfListItem> Opened { get; set; }
        public Action<NorreVo.Shelf.ShelfListItem> Updated { get; set; }
        public Action<NorreVo.Shelf.ShelfListItem> Edited { get; set; }
        public Action<NorreVo.Shelf.ShelfListItem> Deleted { get; set; }

        public bool IsEditing { get { return (NameEdit.Visibility == Visibility.Visible && NameEdit.IsFocused); } }

        public event EventHandler OnClose;

        public ShelfInfoControl()
        {
            InitializeComponent();
        }
        
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            if (Opened != null)
                Opened(_Item);
            e.Handled = true;
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (Updated != null)
                Updated(_Item);
            e.Handled = true;
        }

        private string OriginalName;

        private void Update()
        {
            if (_Item == null) return;
            OriginalName = _Item.Name;
            NameText.Text = _Item.Name;
            FolderText.Text = System.Uri.UnescapeDataString(_Item.Uri.Uri.AbsoluteUri);
            NameEdit.Visibility = Visibility.Hidden;

            switch (_Item.BoxingRule) {
            case BookFileInfo.BoxingRule.Series:
                BoxRadio0.IsChecked = true;
                break;
            case BookFileInfo.BoxingRule.Author:
                BoxRadio1.IsChecked = true;
                break;
            case BookFileInfo.BoxingRule.Folder:
                BoxRadio2.IsChecked = true;
                break;
            }

            switch (_Item.BookNameRule) {
            case BookFileInfo.BookNameRule.FileName:
                NameRadio0.IsChecked = true;
                break;
            case BookFileInfo.BookNameRule.FolderFileName:
                NameRadio1.IsChecked = true;
                break;
            }

            SupportVACheckBox.IsChecked = _Item.SupportVirtualArchive;
        }

        private void NameText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NameEdit.Visibility = Visibility.Visible;
            NameEdit.Text = NameText.Text;
            NameEdit.IsUndoEnabled = false;
            NameEdit.IsUndoEnabled = true;
            NameEdit.SelectAll();
            NameEdit.Focus();
            e.Handled = true;
        }

        private void NameEdit_TextChanged(object sender, TextChangedEventArgs e)
        {
            NameText.Text = NameEdit.Text;
            if (_Item != null)
            {
                if (NameText.Text.Length == 0)
                {
                    NameText.Text = "⚠ No Named";
                }
                _Item.Name = NameText.Text;
                if (Edited != null)
                    Edited(_Item);
            }
            e.Handled = true;
        }

        private void NameEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                NameEdit.Visibility = Visibility.Hidden;
                e.Handled = true;
            }
            if (e.Key == Key.Escape)
            {
                NameEdit.Visibility = Visibility.Hidden;
                // 保存しておいた元の名前に戻す
                NameText.Text = OriginalName;
                _Item.Name = OriginalName;
                if (Edited != null)
                    Edited(_Item);
                e.Handled = true;
            }
        }

        private void BoxRadio0_Checked(object sender, RoutedEventArgs e)
        {
            _Item.BoxingRule = BookFileInfo.BoxingRule.Series;
        }

        private void BoxRadio1_Checked(object sender, RoutedEventArgs e)
        {
            _Item.BoxingRule = BookFileInfo.BoxingRule.Author;
        }

        private void BoxRadio2_Checked(object sender, RoutedEventArgs e)
        {
            _Item.BoxingRule = BookFileInfo.BoxingRule.Folder;
        }

        private void NameRadio0_Checked(object sender, RoutedEventArgs e)
        {
            _Item.BookNameRule = BookFileInfo.BookNameRule.FileName;
        }

        private void NameRadio1_Checked(object sender, RoutedEventArgs e)
        {
            _Item.BookNameRule = BookFileInfo.BookNameRule.FolderFileName;
        }

        private void SupportVACheckBox_Click(object sender, RoutedEventArgs e)
        {
            var chb = sender as CheckBox;
            if (chb == null) return;
            _Item.SupportVirtualArchive = chb.IsChecked != false;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnClose != null)
            {
                OnClose(sender, e);
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var msg = @"本棚「" + _Item.Name + @"」を削除しますか？";
            if (MessageBox.Show(Window.GetWindow(this),
                msg,
                "本棚の削除",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (Deleted != null) Deleted(_Item);
            }
            e.Handled = true;
        }

        private void RefFolderButton_Click(object sender, RoutedEventArgs e)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                string param = "/select,";
                param += "\"";
                param += _Item.Uri.Uri.LocalPath;
                param += "\"";
                System.Diagnostics.Process.Start("EXPLORER.EXE", param);
            });
        }
    }
}
