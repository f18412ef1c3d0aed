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
        TrimmingAdorner trimmAdorner;
        public CoverEditControl() {
            this.InitializeComponent();
            return;
        }

        void OnLoaded(object sender, RoutedEventArgs e) {
            this.adornerLayer = AdornerLayer.GetAdornerLayer( this.SrcImage );
            this.trimmAdorner = new TrimmingAdorner( this.TrimBorder , this.SrcImage, this.Mask1, this.Mask2, this.Mask3, this.Mask4 );
            adornerLayer.Add( this.trimmAdorner );
            return;
        }

        void SrcImageLoaded(object sender, RoutedEventArgs e) {
            this.trimmAdorner.Reset();
            return;
        }

        void ImageGridSizeChanged(object sender, SizeChangedEventArgs e) {
            if (this.trimmAdorner != null) {
                this.trimmAdorner.Reset();
            }
            return;
        }
        public void Show() {
            this.OkButton.IsEnabled = true;
            this.CancelButton.IsEnabled = true;
            this.Visibility = System.Windows.Visibility.Visible;
            this.trimmAdorner.Show();
        }
        public void Hide() {
            this.Visibility = System.Windows.Visibility.Hidden;
            this.trimmAdorner.Hide();
        }
        void SetSource( BitmapImage bi ) {
            this.SrcImage.Source = bi;
            this.trimmAdorner.Source = this.SrcImage;
            return;
        }

        void OnOK(object sender, RoutedEventArgs e) {
            this.OkButton.IsEnabled = false;
            this.CancelButton.IsEnabled = false;
            BitmapSource trimmed;
            String bookID = this.BookID;
            String path      = Common.Config.v.CustomThumbnailDirectoryPath + @"\" + bookID + ".jpg";
            String path_s    = Common.Config.v.CustomThumbnailDirectoryPath + @"\" + bookID + "-L.jpg";
            try {
                if (this.trimmAdorner != null) {
                    // trimming
                    trimmed = this.trimmAdorner.ExecuteTrimming();
                    // rescale and save
                    BitmapImage trimmed_l = Rescale(trimmed, 500);
                    this.SaveFile( trimmed_l, path_s );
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
            if (this.Closed != null) {
                this.Closed(false);
            }
            return;
        }
        void OnCancel(object sender, RoutedEventArgs e) {
            if (this.Closed != null) {
                this.Closed(false);
            }
            return;
        }

        BitmapImage Rescale(BitmapSource bi, int width) {
            BitmapImage output = new BitmapImage();
            BitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add( BitmapFrame.Create( bi, null, null, null ) );
            byte[] buf=new byte[]{};
            using (MemoryStream stream=new MemoryStream()) {
                encoder.Save( stream );
                buf = stream.ToArray();
            }
            int w;
            int h;
            w =   width;
            h =   width;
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
        void SaveFile( BitmapImage bi2, String path) {
            BitmapEncoder jpgencoder = new JpegBitmapEncoder();
            using (FileStream fs = new FileStream(path, FileMode.Create)) {
                jpgencoder.Frames.Add( BitmapFrame.Create( bi2, null, null, null ) );
                jpgencoder.Save( fs );
            }
        }
    }
}
