/*
 * A reusable window that shows a link text and copies it to the clipboard. It hides instead of
 * closing, so the same instance can be shown again.
 */
using System.Windows;
using System.Windows.Controls;

namespace MagnetSearch
{
    /// <summary>
    /// ViewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ViewWindow : Window
    {
        public ViewWindow()
        {
            InitializeComponent();
        }

        public void ShowText(string showText)
        {
            tbMagnet.Text = showText;
            Show();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps this instance usable for later ShowText calls.
            e.Cancel = true;
            this.Hide();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard access can fail while another process holds the clipboard; the error
                // is ignored.
                Clipboard.SetText(tbMagnet.Text);
            }
            catch
            {
            }
        }

        private void btnCopyExit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(tbMagnet.Text);
            }
            catch
            {
            }
            Hide();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = App.GetWindowTitle("查看链接");
        }
    }
}
