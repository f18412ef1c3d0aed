/*
 * Lets the user frame part of a cover image and, on OK, saves that part as two JPEG thumbnails for
 * BookID. OnLoaded attaches a TrimmingAdorner to TrimBorder, and the image-load and size-change
 * handlers reset it so the frame fits the displayed image again. Source, Show and Hide all use
 * that adorner, so they need OnLoaded to have run. OnOK crops through the adorner, scales with
 * Rescale, writes with SaveFile and reports the outcome through Closed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.IO;
namespace PageViewer {
    /// <summary>
    /// CoverEditControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CoverEditControl {
        /// <summary>
        /// Invoked with true only after both thumbnails are saved, and with false on cancel or when
        /// OnOK fails.
        /// </summary>
        public Action<bool> Closed;
        public BitmapImage Source {
            get {
                return null;
            }
            set {
                this.SetSource(value);
            }
        }
        public string BookID { get; set; }

        AdornerLayer adornerLayer;
        TrimmingAdorner trimmingAdorner;
        public CoverEditControl() {
            this.InitializeComponent();
        }

        void OnLoaded(object sender, RoutedEventArgs e) {
            // The adorner sits on the image's adorner layer but adorns TrimBorder, whose margins
            // it moves to form the crop frame.
            this.adornerLayer = AdornerLayer.GetAdornerLayer( this.SrcImage );
            this.trimmingAdorner = new TrimmingAdorner( this.TrimBorder , this.SrcImage, this.Mask1, this.Mask2, this.Mask3, this.Mask4 );
            adornerLayer.Add( this.trimmingAdorner );
        }

        void SrcImageLoaded(object sender, RoutedEventArgs e) {
            this.trimmingAdorner.Reset();
        }

        void ImageGridSizeChanged(object sender, SizeChangedEventArgs e) {
            // Guards against a size change that arrives before OnLoaded has created the adorner.
            if (this.trimmingAdorner != null) {
                this.trimmingAdorner.Reset();
            }
        }
        public void Show() {
            // Re-enables the buttons that OnOK leaves disabled.
            this.OkButton.IsEnabled = true;
            this.CancelButton.IsEnabled = true;
            this.Visibility = System.Windows.Visibility.Visible;
            this.trimmingAdorner.Show();
        }
        public void Hide() {
            this.Visibility = System.Windows.Visibility.Hidden;
            this.trimmingAdorner.Hide();
        }
        void SetSource( BitmapImage bi ) {
            this.SrcImage.Source = bi;
            this.trimmingAdorner.Source = this.SrcImage;
        }

        void OnOK(object sender, RoutedEventArgs e) {
            this.OkButton.IsEnabled = false;
            this.CancelButton.IsEnabled = false;
            BitmapSource trimmed;
            String bookID = this.BookID;
            // Both files go in the configured thumbnail directory under BookID, and the large one
            // gets the -L suffix.
            String path      = Common.Config.v.CustomThumbnailDirectoryPath + @"\" + bookID + ".jpg";
            String path_l    = Common.Config.v.CustomThumbnailDirectoryPath + @"\" + bookID + "-L.jpg";
            try {
                if (this.trimmingAdorner != null) {
                    // trimming
                    trimmed = this.trimmingAdorner.ExecuteTrimming();
                    // rescale and save
                    BitmapImage trimmed_l = Rescale(trimmed, 500);
                    this.SaveFile( trimmed_l, path_l );
                    // rescale and save
                    BitmapImage trimmed_s = Rescale(trimmed_l, 150);
                    this.SaveFile( trimmed_s, path );
                    if (this.Closed != null) {
                        this.Closed(true);
                    }
                    return;
                }
            }catch{
                // pass
            }
            // Reached when there is no adorner or when any step above threw; the exception is
            // dropped, and a large file written before the failure stays on disk.
            if (this.Closed != null) {
                this.Closed(false);
            }
        }
        void OnCancel(object sender, RoutedEventArgs e) {
            if (this.Closed != null) {
                this.Closed(false);
            }
        }

        /// <summary>
        /// Makes the longer side equal width and scales the other side by the aspect ratio. It
        /// encodes to an in-memory BMP first so a BitmapImage can decode it at that size. A
        /// 1000x1500 crop with width 500 takes the else branch: h = 500, w = 500 * 1000 / 1500 =
        /// 333.
        /// </summary>
        BitmapImage Rescale(BitmapSource bi, int width) {
            BitmapImage output = new BitmapImage();
            BitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add( BitmapFrame.Create( bi, null, null, null ) );
            byte[] buf;
            using (MemoryStream stream=new MemoryStream()) {
                encoder.Save( stream );
                buf = stream.ToArray();
            }
            int w = width;
            int h = width;
            if (bi.PixelWidth > bi.PixelHeight) {
                h = (int)(w * (((double)bi.PixelHeight) / ((double)bi.PixelWidth)));
            }else{
                w = (int)(h * (((double)bi.PixelWidth) / ((double)bi.PixelHeight)));
            }
            output.BeginInit();
            output.DecodePixelWidth = w;
            output.DecodePixelHeight = h;
            output.StreamSource   = new MemoryStream(buf);
            output.CreateOptions = BitmapCreateOptions.None;
            output.CacheOption = BitmapCacheOption.Default;
            output.EndInit();
            return output;
        }
        void SaveFile( BitmapImage bi, String path) {
            BitmapEncoder jpgencoder = new JpegBitmapEncoder();
            // FileMode.Create replaces an existing file at path.
            using (FileStream fs = new FileStream(path, FileMode.Create)) {
                jpgencoder.Frames.Add( BitmapFrame.Create( bi, null, null, null ) );
                jpgencoder.Save( fs );
            }
        }
    }
}
