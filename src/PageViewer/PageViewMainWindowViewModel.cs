/*
 * Holds the next book's cover, title, author and message for data binding. Each setter stores the
 * value and raises PropertyChanged with the property's name, even when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
  
namespace PageViewer {
    public class PageViewMainWindowViewModel : INotifyPropertyChanged {
        public ImageSource NextBookImage {
            get {
                return this._NextBookImage;
            }
            set {
                this._NextBookImage = value;
                // The string must match the property name exactly, or bound targets will not
                // refresh.
                this.OnPropertyChanged("NextBookImage");
            }
        } private ImageSource _NextBookImage;
        public string NextBookTitle {
            get {
                return this._NextBookTitle;
            }
            set {
                this._NextBookTitle = value;
                this.OnPropertyChanged("NextBookTitle");
            }
        } private string _NextBookTitle;
        public string NextBookAuthor {
            get {
                return this._NextBookAuthor;
            }
            set {
                this._NextBookAuthor = value;
                this.OnPropertyChanged("NextBookAuthor");
            }
        } private string _NextBookAuthor;
        public string NextBookMessage {
            get {
                return this._NextBookMessage;
            }
            set {
                this._NextBookMessage = value;
                this.OnPropertyChanged("NextBookMessage");
            }
        } private string _NextBookMessage;

        /// <summary>
        /// Does nothing when no handler is attached; derived classes can call it for their own
        /// properties.
        /// </summary>
        protected void OnPropertyChanged(String propertyName) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
