/*
 * Shows an arbitrary element floating in an adorner layer and moves it to follow a screen point.
 * The constructor adds the adorner to a layer, SetScreenPosition stores a position relative to the
 * adorned element and asks the layer to refresh, and GetDesiredTransform applies that position as
 * a translation, so moving never re-runs layout. Detach or Dispose takes it off the layer. Hit
 * testing is off so the floating element does not catch mouse input meant for the elements beneath
 * it.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Common
{
    /// <summary>
    /// 任意の要素を装飾レイヤーに浮かべて表示するアドーナー（ドラッグ中の本棚の影など）
    /// </summary>
    public class ContentAdorner : Adorner, IDisposable
    {
        private readonly UIElement content;
        private readonly Point offset;
        private AdornerLayer layer;

        // 装飾対象の座標系での content の左上
        private Point position;

        /// <param name="adornedElement">装飾対象</param>
        /// <param name="content">表示する要素</param>
        /// <param name="layer">追加先のレイヤー（null なら装飾対象のレイヤー）</param>
        /// <param name="offset">content 内の点。SetScreenPosition の点がここに来る</param>
        public ContentAdorner(UIElement adornedElement, UIElement content, AdornerLayer layer, Point offset)
            : base(adornedElement)
        {
            this.content = content;
            this.offset = offset;
            this.IsHitTestVisible = false;
            // Registering content as the single visual child makes it render and take part in
            // layout; VisualChildrenCount and GetVisualChild must agree with this.
            this.AddVisualChild(content);

            // If no layer is found the adorner is never shown, though SetScreenPosition still
            // stores the position.
            this.layer = layer ?? AdornerLayer.GetAdornerLayer(adornedElement);
            if (this.layer != null)
            {
                this.layer.Add(this);
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return this.content;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Measuring with infinite space gives the content its natural size regardless of the
            // adorned element.
            this.content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return this.content.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Placed at (0,0); the actual position comes only from the transform.
            this.content.Arrange(new Rect(this.content.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // 先に装飾対象の座標系で移動し、それからレイヤーの座標系へ
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(new TranslateTransform(this.position.X, this.position.Y));
            result.Children.Add(base.GetDesiredTransform(transform));
            return result;
        }

        /// <summary>
        /// offset の点がスクリーン座標 screenPoint に来るように content を置く
        /// </summary>
        public void SetScreenPosition(Point screenPoint)
        {
            Point point = this.AdornedElement.PointFromScreen(screenPoint);
            // Example: offset (10,5) and a screen point that maps to (100,50) in the adorned
            // element give position (90,45), so the offset point sits under the screen point.
            this.position = new Point(point.X - this.offset.X, point.Y - this.offset.Y);

            if (this.layer != null)
            {
                // Update makes the layer ask again for the desired transform.
                this.layer.Update(this.AdornedElement);
            }
        }

        /// <summary>
        /// レイヤーから外す
        /// </summary>
        public void Detach()
        {
            if (this.layer != null)
            {
                this.layer.Remove(this);
                // Clearing layer makes a second Detach a no-op.
                this.layer = null;
            }
        }

        public void Dispose()
        {
            this.Detach();
            this.RemoveVisualChild(this.content);
            GC.SuppressFinalize(this);
        }
    }
}
