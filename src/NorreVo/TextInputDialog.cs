using System;
using System.Windows;

namespace NorreVo
{
    /// <summary>
    /// TextInputDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class TextInputDialog : Window
    {
        public string Text { get; set; }

        public TextInputDialog()
        {
            InitializeComponent();
            this.DataContext = this;
            InputTextBox.Focus();
            this.Dispatcher.BeginInvoke(new Action(() => {
                InputTextBox.SelectAll();
            }));
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
