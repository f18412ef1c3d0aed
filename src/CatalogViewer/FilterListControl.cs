/*
 * Provides a check-mark list whose first entry toggles all the others and whose checked state is
 * packed into a uint: bit i stands for entry i+1, and a set bit means that entry is unchecked.
 * Clicks arrive through SelectionChanged, which flips bits and assigns MaskBits; the setter
 * redraws the check marks and reports the new value through MaskBitsChanged. The three subclasses
 * only fill in entries for labels, reading states and ratings.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using NorreVo.Properties;

using Common;

namespace CatalogViewer
{
    public class FilterListControlItem
    {
        public Visibility   Checked     { get; set; }
        public Visibility   Checked2    { get; set; }

        public string       Text        { get; set; }

        public Brush            Background      { get; set; }
    }

    /// <summary>
    /// FilterListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterListControl : UserControl
    {
        /// <summary>
        /// Called with the new bits after each change SetMaskBits applies; not called when the
        /// value is unchanged.
        /// </summary>
        public Action<uint> MaskBitsChanged;

        public uint MaskBits
        {
            get
            {
                return _MaskBits;
            }

            set
            {
                SetMaskBits(value);
            }
        }

        protected uint        _MaskBits       = 0;

        public FilterListControl()
        {
            InitializeComponent();

            AddItem("全て選択");
        }

        /// <summary>
        /// Selecting on mouse down is what makes a click raise FilterList_SelectionChanged.
        /// </summary>
        private void ListBoxItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((ListBoxItem)sender).IsSelected = true;
        }

        public void AddItem(string name)
        {
            FilterListControlItem item      = new FilterListControlItem();

            item.Text       = name;

            item.Checked    = Visibility.Visible;
            item.Checked2   = Visibility.Collapsed;

            FilterList.Items.Add(item);
        }

        public void AddItem(string name, Color background)
        {
            FilterListControlItem item = new FilterListControlItem();

            item.Background = new SolidColorBrush(background);
            item.Text = name;

            item.Checked    = Visibility.Visible;
            item.Checked2   = Visibility.Collapsed;

            FilterList.Items.Add(item);
        }

        protected void SetMaskBits(uint bits)
        {
            // An equal value returns before any redraw or callback.
            if (_MaskBits == bits)
                return;

            _MaskBits = bits;

            FilterListControlItem   toggle = FilterList.Items[0] as FilterListControlItem;

            if (null == toggle)
                return;

            // The toggle shows a full check only when no bit is set, that is, when every entry is
            // checked; Checked2 is switched on below when some but not all entries are checked,
            // giving a partial mark.
            toggle.Checked = bits == 0 ? Visibility.Visible : Visibility.Hidden;
            toggle.Checked2 = Visibility.Hidden;

            for (int i = 1; i < FilterList.Items.Count; i++)
            { 
                FilterListControlItem item = FilterList.Items[i] as FilterListControlItem;

                if (null == item)
                    return;

                // Shifting bits right on each pass lines bit 0 up with entry 1, bit 1 with entry 2
                // and so on; an entry of another type ends the method without Refresh or callback.
                bool check = ((bits & 0x00000001) == 0x00000000);
                item.Checked = check ? Visibility.Visible : Visibility.Hidden;

                if (check && toggle.Checked == Visibility.Hidden)
                    toggle.Checked2 = Visibility.Visible;

                bits >>= 1;
            }

            // The entries raise no change notifications, so the list is refreshed by hand.
            FilterList.Items.Refresh();

            if (MaskBitsChanged != null)
                MaskBitsChanged(MaskBits);
        }

        private void FilterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selected = FilterList.SelectedIndex;
 
            if(selected >= 0)
            {
                if (selected == 0)
                {
                    FilterListControlItem item = FilterList.Items[0] as FilterListControlItem;

                    if (null == item)
                        return;

                    // Clicking the toggle while all entries are checked sets one bit per entry and
                    // unchecks everything (five items give bits 0 to 3, 0xF); otherwise all bits
                    // are cleared and everything is checked.
                    if (item.Checked == Visibility.Visible)
                    {
                        uint all = 0;
                        for (int i = 0; i < FilterList.Items.Count - 1; i++)
                        {
                            all |= 0x00000001u << i;
                        }

                        MaskBits = all;
                    }
                    else
                    {
                        MaskBits = 0;
                    }
                }
                else
                {
                    if (!(FilterList.Items[selected] is FilterListControlItem))
                        return;

                    // Flips only the clicked entry's bit.
                    MaskBits ^= (0x00000001u << (selected - 1));
                }
            }

            // Clearing the selection lets the same entry be clicked again; the nested
            // SelectionChanged this raises has index -1 and only clears again.
            FilterList.UnselectAll();
            e.Handled = true;
        }
    }

    public class LabelFilterListControl : FilterListControl
    {
        public LabelFilterListControl()
        {
            AddItem("ラベルなし");
            if (Config.nv.ColorLabels != null)
            {
                foreach (var l in Config.nv.ColorLabels)
                {
                    // The colour value is unpacked with red in the top byte, then green, then
                    // blue; the lowest byte is not used.
                    AddItem(l.Name, Color.FromRgb((byte)(l.Color >> 24), (byte)(l.Color >> 16), (byte)(l.Color >> 8)));
                }
            }
        }
    }

    public class StatusFilterListControl : FilterListControl
    {
        public StatusFilterListControl()
        {
            AddItem("未読");
            AddItem("途中");
            AddItem("読了");
            AddItem("対象外");
        }
    }

    public class RatinglFilterListControl : FilterListControl
    {
        public RatinglFilterListControl()
        {
            // Entries run from zero stars on bit 0 to five stars on bit 5.
            AddItem("・・・・・");
            AddItem("★・・・・");
            AddItem("★★・・・");
            AddItem("★★★・・");
            AddItem("★★★★・");
            AddItem("★★★★★");
        }
    }
}
