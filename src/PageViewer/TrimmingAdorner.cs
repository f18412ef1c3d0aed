/*
 * Lets the user pick a crop rectangle over a displayed image by moving the adorned element's
 * margins inside its parent, then cuts that rectangle out of the image's pixels. CalcFitMargin
 * gives the margin at which the adorned element exactly covers the displayed image: Reset restores
 * it as the untrimmed state, and NormalizeMargin keeps it as the outer limit. Each edge has a
 * visible knob and a larger invisible one, both wired to the same drag handler, and every margin
 * change is followed by ConformMask so the four masks cover the trimmed-off parts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;


namespace PageViewer {
    public class TrimmingAdorner : Adorner {

        // constants
        private const int MIN_WIDTH  = 120;
        /// <summary>
        /// The visible knob is small, and an invisible KNOB_HIT_SIZE thumb over the same spot
        /// widens the area that starts a drag.
        /// </summary>
        private const int KNOB_SIZE      =  20;  // visible length of knob 
        private const int KNOB_HIT_SIZE  =  80;  // play margin of knob

        // children
        private Thumb thumb_top;
        private Thumb thumb_bottom;
        private Thumb thumb_left;
        private Thumb thumb_right;

        private Thumb thumb_top2;
        private Thumb thumb_bottom2;
        private Thumb thumb_left2;
        private Thumb thumb_right2;

        /// <summary>
        /// Holds the eight thumbs that the adorner exposes as its visual children.
        /// </summary>
        private VisualCollection visualChildren;
        private Image base_image;

        // Masks
        private Rectangle mask1;
        private Rectangle mask2;
        private Rectangle mask3;
        private Rectangle mask4;

        public Image Source {
            set {
                // Assigning a new image resets the crop to the whole image.
                this.base_image = value;
                this.Reset();
            }
            get {
                return this.base_image;
            }
        }

        // build adorner
        public TrimmingAdorner( UIElement adornedElement , Image base_img, Rectangle _mask1, Rectangle _mask2, Rectangle _mask3, Rectangle _mask4 )
            : base( adornedElement ) {
            this.visualChildren = new VisualCollection(this);
            this.base_image = base_img;
            this.mask1 = _mask1;
            this.mask2 = _mask2;
            this.mask3 = _mask3;
            this.mask4 = _mask4;

            // build knobs
            this.BuildAdornerKnob(ref this.thumb_top, ref this.thumb_top2, Cursors.SizeNS);
            this.BuildAdornerKnob(ref this.thumb_bottom, ref this.thumb_bottom2, Cursors.SizeNS);
            this.BuildAdornerKnob(ref this.thumb_left, ref this.thumb_left2, Cursors.SizeWE);
            this.BuildAdornerKnob(ref this.thumb_right, ref this.thumb_right2, Cursors.SizeWE);

            // catch out the drag event
            this.thumb_top.DragDelta += new DragDeltaEventHandler(this.HandleTop);
            this.thumb_top2.DragDelta += new DragDeltaEventHandler(this.HandleTop);
            this.thumb_bottom.DragDelta += new DragDeltaEventHandler(this.HandleBottom);
            this.thumb_bottom2.DragDelta += new DragDeltaEventHandler(this.HandleBottom);
            this.thumb_left.DragDelta += new DragDeltaEventHandler(this.HandleLeft);
            this.thumb_left2.DragDelta += new DragDeltaEventHandler(this.HandleLeft);
            this.thumb_right.DragDelta += new DragDeltaEventHandler(this.HandleRight);
            this.thumb_right2.DragDelta += new DragDeltaEventHandler(this.HandleRight);

            // Knobs start hidden until Show is called.
            this.Hide();
            this.Reset();
        }

        public void Show() {
            this.Reset();
            SetVisibility(Visibility.Visible);
        }
        public void Hide() {
            SetVisibility(Visibility.Hidden);
        }
        /// <summary>
        /// Only the thumbs change visibility; the masks are left as they are.
        /// </summary>
        public void SetVisibility(Visibility v) {
            this.thumb_top.Visibility = v;
            this.thumb_bottom.Visibility = v;
            this.thumb_left.Visibility = v;
            this.thumb_right.Visibility = v;
            this.thumb_top2.Visibility = v;
            this.thumb_bottom2.Visibility = v;
            this.thumb_left2.Visibility = v;
            this.thumb_right2.Visibility = v;
        }

        /// <summary>
        /// Clears any crop by giving the adorned element the fit margin, then lays the masks out to
        /// match.
        /// </summary>
        public void Reset() {
            (this.AdornedElement as FrameworkElement).Margin = CalcFitMargin();
            ConformMask();
        }

        // make knobs
        private void BuildAdornerKnob(ref Thumb knob, ref Thumb knob2, Cursor customizedCursor) {
            // Creates the thumbs only once; a call with fields already set adds nothing.
            if (knob == null) {
                knob = new Thumb();
                knob2 = new Thumb();
                knob.Cursor = customizedCursor;
                knob.Height = knob.Width = KNOB_SIZE;
                knob.Background = new SolidColorBrush( Color.FromArgb(255,0x00,0xff,0xff)  );
                knob.Foreground = new SolidColorBrush( Colors.White  );

                knob2.Cursor = customizedCursor;
                knob2.Height = knob2.Width = KNOB_HIT_SIZE;
                knob2.Opacity = 0;
                knob2.Background = new SolidColorBrush(Colors.Red);
                knob2.Foreground = new SolidColorBrush(Colors.Red);
                // Add the knobs to the VisualCollection.
                visualChildren.Add(knob2);
                // The visible knob is added after the hit knob, so it is drawn on top and takes
                // input in its own small area. The transparent larger knob takes input around it.
                visualChildren.Add(knob);
            }
        }

        //knob events
        private void HandleTop(object sender, DragDeltaEventArgs args) {
            FrameworkElement FE = (this.AdornedElement as FrameworkElement);
            double delta = args.VerticalChange;
            // MIN_WIDTH limits height too. Dragging the top edge down by delta shrinks the frame
            // by delta, so delta is capped: with ActualHeight 150 and a drag of 50, 150 - 50 <
            // 120, so delta becomes 30.
            if (FE.ActualHeight - delta < MIN_WIDTH) {
                delta = FE.ActualHeight - MIN_WIDTH;
            }
            Thickness tk = FE.Margin;
            // Math.Max keeps the margin non-negative, and NormalizeMargin keeps it no smaller than
            // the fit margin, so the frame cannot pass the image edge.
            tk.Top        = Math.Max( tk.Top + delta, 0);
            FE.Margin = NormalizeMargin( tk );

            ConformMask();
        }
        private void HandleBottom(object sender, DragDeltaEventArgs args) {
            FrameworkElement FE = (this.AdornedElement as FrameworkElement);
            double delta = args.VerticalChange;
            // Here a downward drag grows the frame, so the cap applies to upward drags: with
            // ActualHeight 150 and a change of -50, delta becomes -30 and the bottom margin grows
            // by 30.
            if (FE.ActualHeight + delta < MIN_WIDTH) {
                delta = MIN_WIDTH - FE.ActualHeight;
            }
            Thickness tk = FE.Margin;
            tk.Bottom = Math.Max( tk.Bottom - delta, 0);
            FE.Margin = NormalizeMargin( tk );

            ConformMask();
        }
        private void HandleLeft(object sender, DragDeltaEventArgs args) {
            FrameworkElement FE = (this.AdornedElement as FrameworkElement);
            double delta = args.HorizontalChange;
            // Same cap as HandleTop, applied to width.
            if (FE.ActualWidth - delta < MIN_WIDTH) {
                delta = FE.ActualWidth - MIN_WIDTH;
            }
            Thickness tk = FE.Margin;
            tk.Left        = Math.Max( tk.Left + delta, 0);
            FE.Margin = NormalizeMargin( tk );

            ConformMask();
        }
        private void HandleRight(object sender, DragDeltaEventArgs args) {
            FrameworkElement FE = (this.AdornedElement as FrameworkElement);
            double delta = args.HorizontalChange;
            // Same cap as HandleBottom, applied to width.
            if (FE.ActualWidth + delta < MIN_WIDTH) {
                delta = MIN_WIDTH - FE.ActualWidth;
            }
            Thickness tk = FE.Margin;
            tk.Right        = Math.Max( tk.Right - delta, 0);
            FE.Margin = NormalizeMargin( tk );


            ConformMask();
        }

        /// <summary>
        /// Lays out the masks in the parent's coordinates, so the adorned element needs a parent.
        /// mask1 and mask2 are bands above and below the frame, and mask3 and mask4 fill the space
        /// beside the frame between those bands.
        /// </summary>
        private void ConformMask() {
            FrameworkElement tob = this.AdornedElement as FrameworkElement;
            FrameworkElement pnt = tob.Parent as FrameworkElement;
            Thickness tk   = tob.Margin;
            Thickness tk_t = new Thickness();
            Thickness tk_b = new Thickness();
            Thickness tk_l = new Thickness();
            Thickness tk_r = new Thickness();      

            // Adding 0.5 before truncation rounds these non-negative margins to the nearest whole
            // unit.
            tk.Top    = (int)(tk.Top    + 0.5);
            tk.Bottom = (int)(tk.Bottom + 0.5);
            tk.Left   = (int)(tk.Left   + 0.5);
            tk.Right  = (int)(tk.Right  + 0.5);

            // A band's inner edge is set through its opposite margin. With a parent 600 high and a
            // top margin of 80, mask1's bottom margin is 520, so the band ends where the frame
            // begins.
            tk_t.Bottom = pnt.ActualHeight - tk.Top;
            tk_b.Top    = pnt.ActualHeight - tk.Bottom;
            tk_l.Right  = pnt.ActualWidth - tk.Left;
            tk_r.Left   = pnt.ActualWidth - tk.Right;

            tk_l.Top    = tk.Top;
            tk_r.Top    = tk.Top;
            tk_l.Bottom = tk.Bottom;
            tk_r.Bottom = tk.Bottom;

            Thickness fit = this.CalcFitMargin();
            // Outer edges sit 2 units outside the fit margin. A parent 400 wide with an image 300
            // wide gives fit.Left 50, so mask3 starts at 48 and, with a frame left margin of 80,
            // ends at 80.
            tk_t.Top    = fit.Top    - 2;
            tk_b.Bottom = fit.Bottom - 2;
            tk_l.Left   = fit.Left   - 2;
            tk_r.Right  = fit.Right  - 2;
            tk_t.Left = tk_b.Left = fit.Left - 2;
            tk_t.Right = tk_b.Right = fit.Right - 2;

            this.mask1.Margin = tk_t;
            this.mask2.Margin = tk_b;
            this.mask3.Margin = tk_l;
            this.mask4.Margin = tk_r;
        }
        /// <summary>
        /// Gives each thumb a slot the size of the adorner's desired size, shifted by half of it.
        /// The thumbs have fixed sizes and default alignment, so each is centred in its slot, which
        /// puts it on the midpoint of its edge.
        /// </summary>
        protected override Size ArrangeOverride( Size finalSize ) {
            double desiredWidth  = this.AdornedElement.DesiredSize.Width;
            double desiredHeight = this.AdornedElement.DesiredSize.Height;
            double width  = this.DesiredSize.Width;
            double height = this.DesiredSize.Height;

            this.thumb_top.Arrange( new Rect( 0, -height/2, width, height) );
            this.thumb_bottom.Arrange( new Rect( 0, height / 2, width, height) );
            this.thumb_left.Arrange( new Rect(-width / 2 , 0, width, height) );
            this.thumb_right.Arrange( new Rect(width / 2 , 0, width, height) );

            this.thumb_top2.Arrange( new Rect( 0, -height / 2, width, height) );
            this.thumb_bottom2.Arrange( new Rect( 0, height / 2, width, height) );
            this.thumb_left2.Arrange( new Rect(-width / 2 , 0, width, height) );
            this.thumb_right2.Arrange( new Rect(width / 2 , 0, width, height) );
            return finalSize;
        }

        //visuals
        protected override int VisualChildrenCount {
            // These two overrides expose the thumbs to WPF; without them the thumbs would neither
            // render nor receive input.
            get {
                return visualChildren.Count;
            }
        }
        protected override System.Windows.Media.Visual GetVisualChild(int index) {
            return visualChildren[index];
        }

        /// <summary>
        /// Margins that centre an area the size of the displayed image in the parent: a 400x600
        /// parent with a 300x600 image gives 50 left and right and 0 top and bottom. A dimension
        /// where the parent is not larger than the image gets 0, and all four are 0 when there is
        /// no parent.
        /// </summary>
        private Thickness CalcFitMargin() {
            Thickness output = new Thickness(0, 0, 0, 0);
            FrameworkElement parent = (this.AdornedElement as FrameworkElement).Parent as FrameworkElement;
            if (parent == null) {
                return output;
            }
            if (parent.ActualWidth > this.base_image.ActualWidth) {
                output.Left = output.Right = (parent.ActualWidth - this.base_image.ActualWidth) / 2;
            }
            if (parent.ActualHeight > this.base_image.ActualHeight) {
                output.Top = output.Bottom = (parent.ActualHeight - this.base_image.ActualHeight) / 2;
            }
            return output;
        }
        /// <summary>
        /// Raises each side to at least the fit margin, so the frame stays within the displayed
        /// image.
        /// </summary>
        Thickness NormalizeMargin( Thickness tk ) {
            Thickness output = new Thickness();
            Thickness fit = this.CalcFitMargin();
            output.Top      = Math.Max(tk.Top,      fit.Top);
            output.Bottom  = Math.Max(tk.Bottom,   fit.Bottom);
            output.Left  = Math.Max(tk.Left,    fit.Left);
            output.Right = Math.Max(tk.Right,   fit.Right);
            return output;
        }

        public BitmapSource ExecuteTrimming() {
            FrameworkElement tob = this.AdornedElement as FrameworkElement;
            Thickness tk = tob.Margin;
            Thickness fit = CalcFitMargin();
            // Trims are measured from the image edges rather than from the parent's.
            double top    = tk.Top    - fit.Top;
            double bottom = tk.Bottom - fit.Bottom;
            double left   = tk.Left   - fit.Left;
            double right  = tk.Right  - fit.Right;

            // A single display-to-pixel ratio taken from the widths serves both axes. For an image
            // 1200 pixels wide shown 300 wide, r is 4, and a 30-unit left trim becomes X = 120.
            double r = (this.base_image.Source as BitmapImage).PixelWidth / this.base_image.ActualWidth;
            top    *= r;       
            bottom *= r;
            left   *= r;
            right  *= r;
            Int32Rect rect = new Int32Rect();
            rect.X      = (int)left;
            rect.Y      = (int)top;
            rect.Width  = (this.base_image.Source as BitmapImage).PixelWidth  - (int)(left + right);
            rect.Height = (this.base_image.Source as BitmapImage).PixelHeight - (int)(top + bottom);
            CroppedBitmap cb = new CroppedBitmap();
            cb.BeginInit();
            cb.SourceRect=rect;
            cb.Source = (this.base_image.Source as BitmapImage);
            cb.EndInit();
            // Freezing makes the crop read-only and usable from other threads.
            cb.Freeze();
            return cb;
        }
    }
}
