/*
 * A virtualizing wrap panel that does its own scrolling. MeasureOverride lays out every item on a
 * grid using the single shared ItemSize (160x170 by default) and spreads leftover row width as
 * gaps between columns. It records each item's rectangle in containerLayouts and uses
 * ChildGenerator to create containers only for items that meet the viewport, removing the rest
 * afterwards. ArrangeOverride places the realized children at their stored rectangles, shifted by
 * the scroll offset. An optional InsertControl balloon gets a full-width slot below the row of the
 * Selector's selected item, which pushes later rows down; the Calc methods turn item indices and
 * the balloon slot into scroll offsets or percentages.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Common
{
    public class PartableWrapPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// ContainerPositionの取得に必要なヘルパークラス
        /// </summary>
        class ChildGenerator : IDisposable
        {
            /// <summary>
            /// When the owner has no ItemContainerGenerator, _generator stays null and
            /// GetOrCreateChild just returns existing InternalChildren.
            /// </summary>
            public ChildGenerator(PartableWrapPanel owner)
            {
                _owner = owner;
                _generator = owner.ItemContainerGenerator;
            }

            /// <summary>
            /// Finalizer releases the generator tracker if Dispose was not called.
            /// </summary>
            ~ChildGenerator()
            {
                Dispose();
            }

            public void Dispose()
            {
                if (_generatorTracker != null)
                {
                    _generatorTracker.Dispose();
                }
            }

            /// <summary>
            /// Starts a forward generation session at index. GeneratorPositionFromIndex gives
            /// Offset 0 when the item already has a container in child slot gpos.Index; otherwise
            /// the item sits after that slot, so its new container belongs at gpos.Index + 1.
            /// </summary>
            void BeginGenerate(int index)
            {
                _firstGeneratedIndex = index;
                GeneratorPosition gpos = _generator.GeneratorPositionFromIndex(index);
                _currentGenerateIndex = (gpos.Offset == 0) ? gpos.Index : gpos.Index + 1;
                // Passing true lets generation start on an already realized container instead of
                // skipping past it.
                _generatorTracker = _generator.StartAt(gpos, GeneratorDirection.Forward, true);
            }

            /// <summary>
            /// The tracker opened on the first call only steps forward, so callers must pass
            /// consecutive ascending indices within one session; later index arguments only update
            /// _lastGeneratedIndex.
            /// </summary>
            public UIElement GetOrCreateChild(int index)
            {
                if (_generator == null)
                {
                    return _owner.InternalChildren[index];
                }
                else
                {
                    if (_generatorTracker == null)
                    {
                        BeginGenerate(index);
                    }
                    bool isNewlyRealized;
                    var element = _generator.GenerateNext(out isNewlyRealized) as UIElement;
                    // A newly realized container is inserted at the tracked child slot (or
                    // appended past the end) and then prepared; a reused container is already in
                    // InternalChildren.
                    if (isNewlyRealized)
                    {
                        if (_currentGenerateIndex >= _owner.InternalChildren.Count)
                        {
                            _owner.AddInternalChild(element);
                        }
                        else
                        {
                            _owner.InsertInternalChild(_currentGenerateIndex, element);
                        }
                        _generator.PrepareItemContainer(element);
                    }
                    // first..last generated index is the range that CleanupChildren keeps.
                    _lastGeneratedIndex = index;
                    _currentGenerateIndex++;

                    return element;
                }
            }

            /// <summary>
            /// Walks child slots from the end so that removing one never shifts a slot not yet
            /// visited. It removes, from both the generator and InternalChildren, every container
            /// whose item index is outside the generated range. If nothing was generated in this
            /// session both bounds are still 0, so only item 0's container is kept.
            /// </summary>
            public void CleanupChildren()
            {
                if (_generator == null) { return; }
                for (int i = _owner.InternalChildren.Count - 1; i >= 0; i--)
                {
                    GeneratorPosition gpos = new GeneratorPosition(i, 0);
                    int index = _generator.IndexFromGeneratorPosition(gpos);
                    if (index < _firstGeneratedIndex || index > _lastGeneratedIndex)
                    {
                        _generator.Remove(gpos, 1);
                        _owner.RemoveInternalChildRange(i, 1);
                    }
                }
            }

            PartableWrapPanel _owner;

            IDisposable _generatorTracker;
            IItemContainerGenerator _generator;
            int _firstGeneratedIndex;
            int _lastGeneratedIndex;
            int _currentGenerateIndex;
        }

        /// <summary>
        /// 吹き出しのためのパラメータ. わざわざ公開しているのは、PopupのオフセットにWrapPanel自体のオフセットを保存しておくのが面倒なため
        /// </summary>
        public Control InsertControl = null;
        /// <summary>
        /// The balloon's rectangle in unscrolled panel coordinates; MeasureOverride sets it and
        /// ArrangeInsertControl shifts it by the offset.
        /// </summary>
        private Rect InsertControl_Position = new Rect();
        /// <summary>
        /// Returns the X of the centre of the item's column so the balloon can point at it, using
        /// the same column and gap formula as MeasureOverride. For example, width 700 with 160-wide
        /// items gives 4 columns and a gap of (700-640)/3 = 20, so item 5 falls in column 1 at
        /// 1*(160+20)+80 = 260. With ItemStretch the result is half of ItemSize.Width for any
        /// index.
        /// </summary>
        public double CalcBalloonHorizontalPosition(int item_index)
        {
            Size item_size;
            if (ItemStretch)
            {
                item_size = ContainerSizeForIndex(0);
                return item_size.Width * 0.5d;
            }
            else
            {
                item_size = ContainerSizeForIndex(0);
                // At least one column, so the modulo below never divides by zero when the panel is
                // narrower than an item.
                int one_line_count = Math.Max(1, (int)(LastAvailableSize.Width / item_size.Width));
                int index = item_index % one_line_count;
                var slice = 0.0d;
                if (one_line_count > 1)
                {
                    slice = LastAvailableSize.Width - one_line_count * item_size.Width;
                    slice /= (one_line_count -1);
                }
                return ((double)index) * (item_size.Width + slice) + item_size.Width / 2;
            }
        }
        /// <summary>
        /// The top of the row holding item_index is its row number times the item height. For
        /// example, with 4 columns and height 170, item 9 is in row 2, giving 340. Only rows are
        /// counted; TopOffset and the balloon height are not added.
        /// </summary>
        public double CalcScrollOffset(int item_index)
        {
            if (item_index < 0) { return 0; }
            var item_size = ContainerSizeForIndex(0);
            int one_line_count = ItemStretch ? 1 : Math.Max(1, (int)(LastAvailableSize.Width / item_size.Width));
            var line = item_index / one_line_count;
            return line * item_size.Height;
        }

        /// <summary>
        /// 行の先頭列にposition位置のアイテムが来るようスクロールしたとき、何パーセントスクロールすればよいかを算出する
        /// </summary>
        /// <param name="item_index"></param>
        /// <returns></returns>
        public double CalcScrollPercent(int item_index)
        {
            // scrollable is the largest vertical offset; when there is no scroll range the result
            // is 0, which also avoids dividing by zero.
            var scrollable = ExtentHeight - ViewportHeight;
            if (scrollable <= 0) { return 0; }
            double item_offset = CalcScrollOffset(item_index);
            return 100d * Math.Min(1, (item_offset) / scrollable);
        }

        public double CalcBalloonHeightScrollPercent()
        {
            if(InsertControl != null)
            {
                var scrollable = ExtentHeight - ViewportHeight;
                if (scrollable <= 0) { return 0; }
                // Uses the balloon's Height property, while MeasureOverride reserves its
                // ActualHeight.
                double strechedPercent = InsertControl.Height / scrollable;
                return 100d * strechedPercent;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 吹き出しコントロールをもっともよく見れる位置までスクロールしたときに、何パーセントスクロールすればよいかを算出する
        /// </summary>
        /// <returns></returns>
        public double CalcBalloonBottomScrollPercent()
        {
            if (InsertControl != null)
            {
                var scrollable = ExtentHeight - ViewportHeight;
                if (scrollable <= 0) { return 0; }
                // The offset that brings the balloon's bottom to the viewport's bottom, as a
                // fraction of the range; a negative value (balloon already inside the first
                // screen) becomes 0.
                double scrollPercent = Math.Max(0, (InsertControl_Position.Bottom - ViewportHeight) / scrollable);
                return 100d * scrollPercent;
            }
            else
            {
                return 0;
            }
        }

        public double CalcBalloonBottomScrollOffset()
        {
            if (InsertControl != null)
            {
                // Same target in pixels but not clamped, so it can be negative; SetVerticalOffset
                // would turn a negative value into 0.
                double scroll = InsertControl_Position.Bottom - ViewportHeight;
                return scroll;   
            }
            else
            {
                return 0;
            }
        }

        public double OffsetX
        {
            get { return offset.X; }
        }
        public double OffsetY
        {
            get { return offset.Y; }
        }

        /// <summary>
        /// None means there is no balloon; Out, Full and Part describe how the balloon rectangle
        /// relates to the visible rectangle.
        /// </summary>
        public enum IntersectType
        {
            None,
            Out,
            Full,
            Part
        }
        public IntersectType IsBalloonInViewport
        {
            get
            {
                if (InsertControl == null) { return IntersectType.None; }
                // The visible rectangle is built from the scroll offset and the last measure size,
                // in the same unscrolled coordinates as InsertControl_Position.
                Rect viewportRectange = new Rect(this.offset, this.LastAvailableSize);
                if (viewportRectange.Contains(InsertControl_Position))
                {
                    return IntersectType.Full;
                }
                else if (InsertControl_Position.IntersectsWith(viewportRectange))
                {
                    return IntersectType.Part;
                }
                else
                {
                    return IntersectType.Out;
                }
            }
        }
        public IntersectType IsItemInViewport
        {
            get
            {
                // Performs the same test as IsBalloonInViewport, also on InsertControl_Position.
                if (InsertControl == null) { return IntersectType.None; }
                Rect viewportRectange = new Rect(this.offset, this.LastAvailableSize);
                if(viewportRectange.Contains(InsertControl_Position))
                {
                    return IntersectType.Full;
                }
                else if(InsertControl_Position.IntersectsWith(viewportRectange))
                {
                    return IntersectType.Part;
                }
                else
                {
                    return IntersectType.Out;
                }
            }
        }

        /// <summary>
        /// ItemWidth and ItemHeight only constrain the Measure call on realized children; positions
        /// and the extent come from ItemSize.
        /// </summary>
        [TypeConverter(typeof(LengthConverter)), Category("共通")]
        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }
        [TypeConverter(typeof(LengthConverter)), Category("共通")]
        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }
        /// <summary>
        /// Blank space above the first row, or at the top of each column when vertical. It is a
        /// plain property, so changing it does not trigger a new measure.
        /// </summary>
        [TypeConverter(typeof(LengthConverter)), Category("共通")]
        public double TopOffset { get; set; }

        /// <summary>
        /// trueのとき、折り返し処理をせず全アイテムを横幅いっぱいに広げる
        /// </summary>
        [Category("共通"), Description("アイテムを幅いっぱいまで広げ、折り返し処理を無効化する")]
        public bool ItemStretch { get; set; }

        /// <summary>
        /// The size every item is laid out with (see ContainerSizeForIndex). Setting it does not
        /// invalidate the measure.
        /// </summary>
        public Size ItemSize
        {
            get
            {
                return itemSize;
            }
            set
            {
                itemSize = value;
            }
        }

        /// <summary>
        /// Accepts NaN (unset) or any finite value that is zero or more; the property system
        /// rejects negative values and positive infinity.
        /// </summary>
        private static bool IsWidthHeightValid(object value)
        {
            double d = (double)value;
            return (Double.IsNaN(d) || (d >= 0.0d && !Double.IsPositiveInfinity(d)));
        }
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register("ItemWidth", typeof(double), typeof(PartableWrapPanel),
            new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure),
            new ValidateValueCallback(IsWidthHeightValid));

        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight", typeof(double), typeof(PartableWrapPanel),
            new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure),
            new ValidateValueCallback(IsWidthHeightValid));

        [Category("共通")]
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        /// <summary>
        /// Reuses WrapPanel's property; a change resets the scroll offset and remeasures.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            WrapPanel.OrientationProperty.AddOwner(typeof(PartableWrapPanel),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure,
                new PropertyChangedCallback(OnOrientationChanged)));

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PartableWrapPanel panel = d as PartableWrapPanel;
            // An offset belongs to one orientation, so scrolling goes back to the origin.
            panel.offset = new Point();
            panel.InvalidateMeasure();
        }

        /// <summary>
        /// The size from the latest measure; the Calc methods and viewport tests treat it as the
        /// viewport size.
        /// </summary>
        protected Size LastAvailableSize;

        protected override Size MeasureOverride(Size availableSize)
        {
            // Every item is laid out, not just the visible ones, so containerLayouts and the
            // extent always cover the whole list.
            try
            {
                LastAvailableSize = availableSize;

                containerLayouts.Clear();
                bool itemWidthSet = !(Double.IsNaN(ItemWidth));
                bool itemHeightSet = !(Double.IsNaN(ItemHeight));
                // When ItemWidth or ItemHeight is unset, the child is unconstrained on that axis.
                Size childConstraint = new Size(itemWidthSet ? ItemWidth : Double.PositiveInfinity, itemHeightSet ? ItemHeight : Double.PositiveInfinity);
                UIElementCollection children = this.InternalChildren;
                bool isHorizontal = (Orientation == Orientation.Horizontal);
                int childCount = children.Count;

                // InternalChildren holds only realized containers, so inside an ItemsControl the
                // item count comes from its Items.
                var itemsOwner = ItemsControl.GetItemsOwner(this);
                if (itemsOwner != null)
                {
                    childCount = itemsOwner.Items.Count;
                }
                // A new generation session for each pass; it is cleaned up and disposed near the
                // end.
                ChildGenerator generator = new ChildGenerator(this);


                double x_value = 0;
                double topOffset = TopOffset;
                double y_value = topOffset;

                //現在列の積算サイズ
                Size stackSize = new Size();
                Size panelSize = new Size();

                //アイテムの余白を計算。現在の検索サイズでアイテムが何行表示できるか
                var slice = 0.0d;
                if (childCount > 0)
                {
                    // All items share ItemSize, so item 0 stands for any item. For example, width
                    // 700 with 160-wide items gives 4 columns, 60 spare and a gap of 20; with one
                    // column or fewer there is no gap.
                    Size item_size = ContainerSizeForIndex(0);
                    int one_line_count = (int)(availableSize.Width / item_size.Width);
                    if (one_line_count > 1)
                    {
                        slice = availableSize.Width - one_line_count * item_size.Width;
                        slice /= (one_line_count - 1);
                    }
                }
                // Counts items in the current row. Because stackSize leaves the gaps out, item k
                // in a row gets k gaps: with a gap of 20, x is 0, then 160+20 = 180, then 320+40 =
                // 360.
                int sliceCounter = 0;

                var insert_index = -1;
                bool insert_swapped = false;
                double insert_height = 0;

                // A balloon slot is reserved only when the owner is a Selector and InsertControl
                // is set; SelectedIndex -1 means no slot.
                if (itemsOwner is Selector && InsertControl != null)
                {
                    //選択中のアイテム
                    insert_index = (itemsOwner as Selector).SelectedIndex;
                    // ActualHeight comes from the balloon's previous layout.
                    insert_height = InsertControl.ActualHeight;
                }
                for (int i = 0; i < childCount; i++)
                {
                    Size childSize = ContainerSizeForIndex(i);
                    if (ItemStretch)
                    {
                        // A stretched item takes the full width, so each one fills its own row.
                        childSize.Width = availableSize.Width;
                    }

                    //列幅内に子要素を収められない場合の処理. Orientation == Horizontal => childSize.Width + stackSize.Width > availableSize.Width
                    if (isHorizontal ? stackSize.Width + childSize.Width > availableSize.Width : stackSize.Height + childSize.Height > availableSize.Height)
                    {
                        // Item i does not fit: move to the start of the next row (horizontal), or
                        // to the next column at topOffset (vertical).
                        x_value = isHorizontal ? 0 : x_value + stackSize.Width;
                        y_value = isHorizontal ? y_value + stackSize.Height : topOffset;
                        //余白カウンタを初期化
                        sliceCounter = 0;

                        //吹き出しを折り返し後挿入するタイプだった場合
                        if(!insert_swapped && insert_index >= 0 && i > insert_index)
                        {
                            // This is the first wrap after the selected item, so the balloon takes
                            // a full-width slot at the top of the new row, and every later item is
                            // pushed down.
                            insert_swapped = true;
                            InsertControl_Position.X = 0;
                            InsertControl_Position.Y = y_value;
                            InsertControl_Position.Width = availableSize.Width;
                            InsertControl_Position.Height = insert_height;
                        }
                    }

                    x_value += slice * sliceCounter++;

                    //挿入コントロールを折り返し位置に挿入する計算
                    if(insert_swapped && InsertControl != null)
                    {
                        // y_value is rebuilt from panelSize at the end of each pass, and panelSize
                        // does not hold the balloon, so its height must be added again for every
                        // item after the swap.
                        y_value += insert_height;
                    }

                    //生成するかどうかの判定
                    Rect itemBounds = new Rect(x_value, y_value, childSize.Width, childSize.Height);
                    // Only items whose rectangle overlaps the visible area get a container; the
                    // rest keep just their computed rectangle.
                    Rect viewportRectange = new Rect(this.offset, availableSize);
                    if (itemBounds.IntersectsWith(viewportRectange))
                    {
                        //アイテムの実態を作成
                        generator.GetOrCreateChild(i).Measure(childConstraint);
                        // Size is read again after Measure; with the fixed ItemSize it stays the
                        // same.
                        childSize = ContainerSizeForIndex(i);
                        if (ItemStretch)
                        {
                            childSize.Width = availableSize.Width;
                        }
                    }

                    //アイテムの座標情報を保持しておく
                    containerLayouts[i] = new Rect(x_value, y_value, childSize.Width, childSize.Height);



                    //列出力済みサイズの計算（次の列を出力する位置を出力）
                    if (isHorizontal ? stackSize.Width + childSize.Width > availableSize.Width : stackSize.Height + childSize.Height > availableSize.Height) //行出力済みの幅＋今の列の幅 \ 次の行回し
                    {
                        // The item overflowed: fold the current row into panelSize and start a new
                        // row holding just this item. An item larger than the panel by itself is
                        // counted as a full row and the stack is emptied.
                        panelSize.Width = isHorizontal ? Math.Max(stackSize.Width, panelSize.Width) : panelSize.Width + stackSize.Width;
                        panelSize.Height = isHorizontal ? panelSize.Height + stackSize.Height : Math.Max(stackSize.Height, panelSize.Height);
                        stackSize = childSize;
                        if (isHorizontal ? childSize.Width > availableSize.Width : childSize.Height > availableSize.Height)
                        {
                            panelSize.Width = isHorizontal ? Math.Max(childSize.Width, panelSize.Width) : panelSize.Width + childSize.Width;
                            panelSize.Height = isHorizontal ? panelSize.Height + childSize.Height : Math.Max(childSize.Height, panelSize.Height);
                            stackSize = new Size();
                        }
                    }
                    else
                    {
                        // The item fits, so the row grows by its width and keeps its tallest
                        // height.
                        stackSize.Width = isHorizontal ? stackSize.Width + childSize.Width : Math.Max(childSize.Width, stackSize.Width);
                        stackSize.Height = isHorizontal ? Math.Max(childSize.Height, stackSize.Height) : stackSize.Height + childSize.Height;
                    }



                    // The next position comes from the accumulated sizes; topOffset is added
                    // because panelSize leaves it out until the end.
                    x_value = isHorizontal ? stackSize.Width : panelSize.Width;
                    y_value = isHorizontal ? panelSize.Height : stackSize.Height;
                    y_value += topOffset;
                }

                // Fold the last open row into the total.
                panelSize.Width = isHorizontal ? Math.Max(stackSize.Width, panelSize.Width) : panelSize.Width + stackSize.Width;
                panelSize.Height = isHorizontal ? panelSize.Height + stackSize.Height : Math.Max(stackSize.Height, panelSize.Height);
                //topoffsetのみの場合とか
                if (panelSize.Height > 0)
                {
                    // A height of 0 means nothing was laid out, so an empty list gets neither
                    // TopOffset nor a balloon slot.
                    panelSize.Height += topOffset;

                    if(insert_index >= 0)
                    {
                        // No wrap followed the selected item (it is in the last row), so the
                        // balloon goes below the last row; in both cases its height is added to
                        // the extent.
                        if (!insert_swapped)
                        {
                            InsertControl_Position.X = 0;
                            InsertControl_Position.Y = panelSize.Height;
                            InsertControl_Position.Width = availableSize.Width;
                            InsertControl_Position.Height = insert_height;
                        }
                        //吹き出しをそのままの位置で出力する場合
                        panelSize.Height += insert_height;
                    }
                }

                //外枠サイズを保存
                extent = panelSize;
                // extent and viewport supply the IScrollInfo sizes that the Set offset methods
                // clamp against.
                viewport = availableSize;
                //不要になったコンテナーをクリア
                generator.CleanupChildren();
                // Ends the tracker session opened by the first GetOrCreateChild.
                generator.Dispose();
                //スクロール処理を行っていたら、ツリー全体にスクロール情報の更新を通知する
                if (ScrollOwner != null) { ScrollOwner.InvalidateScrollInfo(); }

                // WPF layout rejects NaN from MeasureOverride, so such a value is returned as 0.
                if (Double.IsNaN(panelSize.Height))
                {
                    panelSize.Height = 0;
                }
                if (Double.IsNaN(panelSize.Width))
                {
                    panelSize.Width = 0;
                }
                return panelSize;
            }
            catch (Exception ex)
            {
                // Any exception is logged and the panel reports zero size instead of letting it
                // escape layout.
                SysLog.WriteError(this, ex.ToString(), "MeasureOverride");
                return new Size();
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            try
            {
                // Children are moved by the negative scroll offset, so scrolling means
                // re-arranging at shifted rectangles; a child with no stored rectangle is not
                // arranged.
                foreach (UIElement child in this.InternalChildren)
                {
                    var g = ItemContainerGenerator as ItemContainerGenerator;
                    // Maps the container back to its item index; without an ItemContainerGenerator
                    // the child slot is the index.
                    int index = (g != null) ? g.IndexFromContainer(child) : this.InternalChildren.IndexOf(child);

                    //ここがマイナスでスクロールにより正しい座標を算出するキモ
                    if (containerLayouts.ContainsKey(index))
                    { 
                        var layout = containerLayouts[index]; layout.Offset(offset.X * -1, offset.Y * -1);
                        if (Double.IsNaN(layout.Height))
                        {
                            layout.Height = 0;
                        }
                        if (Double.IsNaN(layout.Width))
                        {
                            layout.Width = 0;
                        }
                        child.Arrange(layout);
                    }
                    
                }
                ArrangeInsertControl();
            }
            catch (Exception ex)
            {
                SysLog.WriteError(this, ex.ToString(), "ArrangeOverride");
            }
            return finalSize;
        }

        protected void ArrangeInsertControl()
        {
            if (InsertControl != null)
            {
                Rect layout = InsertControl_Position;
                layout.Offset(offset.X * -1, offset.Y * -1);
                // The balloon uses the same offset-shifted coordinates as the items.
                InsertControl.Arrange(layout);
            }
        }

        private Size ContainerSizeForIndex(int index)
        {
            // Every index gets the shared ItemSize, which the column math relies on when it
            // samples index 0.
            return itemSize;
        }
        /// <summary>
        /// Maps item index to its rectangle in unscrolled panel coordinates; cleared and rebuilt on
        /// every measure.
        /// </summary>
        private Dictionary<int, Rect> containerLayouts = new Dictionary<int, Rect>();

        Size itemSize = new Size(160, 170);

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // Remove, Replace and Move drop the affected containers at the generator
                    // position; other actions are not handled here.
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
            }
        }


        public double ExtentHeight
        {
            get { return extent.Height; }
        }

        public double ExtentWidth
        {
            get { return extent.Width; }
        }

        Size extent = new Size();

        public double ViewportHeight
        {
            get { return viewport.Height; }
        }

        public double ViewportWidth
        {
            get { return viewport.Width; }
        }

        Size viewport = new Size();

        public double HorizontalOffset
        {
            get { return offset.X; }
        }

        public double VerticalOffset
        {
            get { return offset.Y; }
        }
        /// <summary>
        /// Scroll position in panel coordinates, kept in range by SetHorizontalOffset and
        /// SetVerticalOffset.
        /// </summary>
        Point offset = new Point();

        public ScrollViewer ScrollOwner { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        public bool CanVerticallyScroll { get; set; }

        public void LineUp()
        {
            // Line, page and wheel steps all go through the Set offset methods, which clamp the
            // value and remeasure.
            SetVerticalOffset(VerticalOffset - System.Windows.SystemParameters.ScrollHeight);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + System.Windows.SystemParameters.ScrollHeight);
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - System.Windows.SystemParameters.ScrollWidth);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + System.Windows.SystemParameters.ScrollWidth);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - viewport.Height);
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + viewport.Height);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - viewport.Width);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + viewport.Width);
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - System.Windows.SystemParameters.ScrollHeight * System.Windows.SystemParameters.WheelScrollLines);
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + System.Windows.SystemParameters.ScrollHeight * System.Windows.SystemParameters.WheelScrollLines);
        }

        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - System.Windows.SystemParameters.ScrollWidth * System.Windows.SystemParameters.WheelScrollLines);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + System.Windows.SystemParameters.ScrollWidth * System.Windows.SystemParameters.WheelScrollLines);
        }

        public Rect MakeVisible(System.Windows.Media.Visual visual, Rect rectangle)
        {
            // Maps the visual to its item index, then scrolls as little as needed to bring its
            // stored rectangle into view. The right and bottom edges are handled first and the
            // left and top edges last, so an item larger than the viewport shows its top-left
            // corner.
            int index = this.InternalChildren.IndexOf(visual as UIElement);
            var generator = ItemContainerGenerator;
            if (generator != null)
            {
                GeneratorPosition pos = new GeneratorPosition(index, 0);
                index = generator.IndexFromGeneratorPosition(pos);
            }
            // An unknown visual, or an item with no stored layout, gives Rect.Empty and no
            // scrolling.
            if (index < 0)
            {
                return Rect.Empty;
            }
            if (!containerLayouts.ContainsKey(index))
            {
                return Rect.Empty;
            }
            Rect rc = containerLayouts[index];
            if (HorizontalOffset + ViewportWidth < rc.X + rc.Width)
            {
                SetHorizontalOffset(rc.X + rc.Width - ViewportWidth);
            }
            if (rc.X < HorizontalOffset)
            {
                SetHorizontalOffset(rc.X);
            }
            if (VerticalOffset + ViewportHeight < rc.Y + rc.Height)
            {
                SetVerticalOffset(rc.Y + rc.Height - ViewportHeight);
            }
            // TopOffset is subtracted so that much space shows above the item; for the first row
            // (Y = TopOffset) this scrolls to 0.
            if (rc.Y - TopOffset < VerticalOffset)
            {
                SetVerticalOffset(rc.Y - TopOffset);
            }
            // The returned rectangle is trimmed to the viewport size.
            rc.Width = Math.Min(ViewportWidth, rc.Width);
            rc.Height = Math.Min(ViewportHeight, rc.Height);
            return rc;
        }

        public void SetHorizontalOffset(double offset)
        {
            // Clamps to the range 0 to extent minus viewport, and forces 0 when the content fits.
            // For example, extent 1000, viewport 400 and a request of 700 give 600.
            if (offset < 0 || ViewportWidth >= ExtentWidth)
            {
                offset = 0;
            }
            else if (offset + ViewportWidth >= ExtentWidth)
            {
                offset = ExtentWidth - ViewportWidth;
            }

            this.offset.X = offset;

            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
            // Remeasuring realizes containers for the newly visible range.
            InvalidateMeasure();
        }

        public void SetVerticalOffset(double offset)
        {
            // Same clamping on the vertical axis; the extent includes TopOffset and the balloon
            // height, so both can be scrolled to.
            if (offset < 0 || ViewportHeight >= ExtentHeight)
            {
                offset = 0;
            }
            else if (offset + ViewportHeight >= ExtentHeight)
            {
                offset = ExtentHeight - ViewportHeight;
            }

            this.offset.Y = offset;

            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
            InvalidateMeasure();
        }
    }

}
