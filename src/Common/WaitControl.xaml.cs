/*
 * Shows or hides a wait overlay, starting the "Rot" storyboard resource on Show and stopping it on
 * Hide.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    /// <summary>
    /// WaitControl.xaml の相互作用ロジック
    /// </summary>
    public partial class WaitControl : UserControl
    {
        public WaitControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Does nothing here; ActiveWaitControl overrides it.
        /// </summary>
        public virtual void ControlLoaded(object sender, RoutedEventArgs e)
        {
           
        }

        public void Show()
        {
            // Acting only when visibility really changes keeps repeated Show calls from restarting
            // the animation and makes repeated Hide calls harmless.
            if (this.Visibility != Visibility.Visible)
            {
                (this.Resources["Rot"] as System.Windows.Media.Animation.Storyboard).Begin();
                this.Visibility = Visibility.Visible;
            }
        }

        public void Hide()
        {
            if (this.Visibility == Visibility.Visible)
            {
                (this.Resources["Rot"] as System.Windows.Media.Animation.Storyboard).Stop();
                this.Visibility = Visibility.Collapsed;
            }
        }

    }
}
