using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows.Threading;

namespace CatalogViewer
{
    /// <summary>
    /// ThumbnailProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ThumbnailProgressWindow : Window
    {
        DispatcherTimer timer;

        public string ShelfName { get; set; }

        private int _CurrentCount;
        public int CurrentCount {
            get => _CurrentCount;
            set => _CurrentCount = value;
        }

        private int _BaseCount = 100;
        public int BaseCount {
            get => _BaseCount;
            set {
                _BaseCount = value;
                MainBar.Maximum = _BaseCount;
                timer.Start();
            }
        }

        public int ErrorCount { get; set; }

        private object countLock = new object();
        private bool _Completed = false;
        
        public void Progress()
        {
            lock (countLock) {
                _CurrentCount++;
            }
        }

        public void BadProgress()
        {
            lock (countLock) {
                _CurrentCount++; ErrorCount++;
            }
        }


        public ThumbnailProgressWindow()
        {
            InitializeComponent();

            TaskbarItemInfo = new TaskbarItemInfo() {
                ProgressState = TaskbarItemProgressState.Normal,
                ProgressValue = 0
            };

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += (s, ev) => {
                if (_Completed) {
                    Close();
                    return;
                }
                MainBar.Value = _CurrentCount;
                Message.Content = _CurrentCount.ToString() + "/" + _BaseCount.ToString() +
                  (ErrorCount > 0 ? " error:" + ErrorCount.ToString() : "");
                TaskbarItemInfo.ProgressValue = (double)_CurrentCount / (double)_BaseCount;
                if (_CurrentCount >= _BaseCount) {
                    _Completed = true;
                }
            };
            Closed += (e, ev) => {
                timer.Stop();
            };
        }
    }
}
