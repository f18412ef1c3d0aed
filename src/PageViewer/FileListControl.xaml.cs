/*
 * Lists a book's page entries and keeps the list selection in step with the viewed page, raising
 * PageChanged only for selections the user makes. Select sets selectingByCode before it changes
 * the selection, so the handler can tell the two apart.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace PageViewer {
    /// <summary>
    /// FileListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FileListControl : UserControl {
        public Action<Int32> PageChanged;
        Boolean selectingByCode;
        public FileListControl() {
            this.InitializeComponent();
        }
        public void Init( List<EntryFileData> data ) {
            this.FileList.Items.Clear();
            if (data!=null) {
                foreach (EntryFileData fd in data) {
                    this.FileList.Items.Add( fd );
                }
            }
        }
        public void Refresh() {
            this.FileList.Items.Refresh();
        }
        public void Select( Int32 page ) {
            this.selectingByCode = true;
            Object curSel = FileList.SelectedItem;
            // Reassigning the item that is already selected raises no SelectionChanged, so the
            // flag is cleared here; otherwise it would swallow the next user selection.
            if (curSel != null && (curSel as EntryFileData).PageIndex == page) {
                this.selectingByCode = false;
            }
            foreach (Object obj in this.FileList.Items) {
                if ((obj as EntryFileData).PageIndex == page) {
                    this.FileList.SelectedItem = obj;
                    this.FileList.ScrollIntoView( obj );
                    this.FileList.UpdateLayout();
                    this.FileList.Focus();
                    return;
                }
            }
            // No entry has this page, so no event will come to clear the flag.
            this.selectingByCode = false;
        }

        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!this.selectingByCode) {
                if (e.AddedItems.Count > 0) {
                    if (this.PageChanged != null) {
                        EntryFileData fd = e.AddedItems[0] as EntryFileData;
                        this.PageChanged( fd.PageIndex );
                    }
                }
            }
            // Each event clears the flag, so suppression covers only the one change that Select
            // makes.
            this.selectingByCode = false;
        }
    }
}
