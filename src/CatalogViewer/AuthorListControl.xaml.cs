/*
 * Lists author names with their counts and reports the selected author's original name through
 * SelectionChanged. Init rebuilds the rows from the author list and shows a placeholder label for
 * an empty name while keeping the empty string for matching and reporting. SelectedItem, JumpIn
 * and Reset move the selection by name or to the first row. Every resulting selection change is
 * reported through the list's own handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CatalogViewer
{
    /// <summary>
    /// AuthorListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AuthorListControl : UserControl
    {
        /// <summary>
        /// Name is the display text, OriginalName the value matched by JumpIn and reported to
        /// SelectionChanged, and Count is pre-formatted as text for display.
        /// </summary>
        private class AuthorItem
        {
            public string Name { get; set; }
            public string Count { get; set; }
            public string OriginalName { get; set; }
        }

        public Action<string> SelectionChanged;

        /// <summary>
        /// The getter gives null when nothing is selected, and the setter does nothing when no row
        /// has that exact original name.
        /// </summary>
        public string SelectedItem { 
            get
            {
                var i = this.AuthorList.SelectedIndex;

                if (i >= 0)
                {
                    var item = this.AuthorList.Items.GetItemAt(i) as AuthorItem;
                    if (item != null)
                    {
                        return item.OriginalName;
                    }
                }

                return null;
            }
            set
            {
                this.JumpIn(value);
            }
        }

        public AuthorListControl()
        {
            this.InitializeComponent();
        }

        public void Init(List<Common.BookUtility.AuthorInfo> list, bool call_SelectionChanged)
        {
            this.AuthorList.Items.Clear();
            // An empty list leaves the control with no rows and no selection and raises nothing.
            if (list.Count <= 0) return;

            foreach (var aItem in list)
            {
                var item = new AuthorItem();
                item.OriginalName = aItem.Name;
                if (aItem.Name == "")
                {
                    item.Name = "不明";                    
                }
                else
                {
                    item.Name = aItem.Name;
                }
                item.Count = aItem.Count.ToString();
            
                this.AuthorList.Items.Add(item);
            }

            // Moving the selection from none to the first row can already raise SelectionChanged
            // through AuthorList_SelectionChanged; the explicit call below reports the first
            // author's name again.
            this.AuthorList.SelectedIndex = 0;
            
            if (call_SelectionChanged && this.SelectionChanged != null)
            {
                this.SelectionChanged(list[0].Name);
            }
        }

        private void AuthorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var i = this.AuthorList.SelectedIndex;

            if (i >= 0 && this.SelectionChanged != null)
            {
                var item = this.AuthorList.Items.GetItemAt(i) as AuthorItem;
                if (item != null)
                {
                    this.SelectionChanged(item.OriginalName);
                }
            }
        }

        public void JumpIn(string author)
        {
            // Linear search for the first exact OriginalName match; with no match the current
            // selection is left as it was.
            for (int i=0; i<this.AuthorList.Items.Count; i++)
            {
                var item = this.AuthorList.Items.GetItemAt(i) as AuthorItem;
                if (item != null && item.OriginalName == author)
                {
                    this.AuthorList.UnselectAll();
                    this.AuthorList.SelectedIndex = i;
                    this.AuthorList.ScrollIntoView(this.AuthorList.Items[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// Selects and scrolls to the first row, which raises SelectionChanged for it when the
        /// selection actually moves; an empty list is left alone.
        /// </summary>
        public void Reset()
        {
            if (this.AuthorList.Items.Count <= 0) return;

            this.AuthorList.UnselectAll();
            this.AuthorList.SelectedIndex = 0;
            this.AuthorList.ScrollIntoView(this.AuthorList.Items[0]);
        }
    }
}
