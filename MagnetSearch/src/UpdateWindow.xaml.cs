/*
 * Checks the server for a newer version when the window loads. A background thread downloads a
 * reply of the form status|url, then marshals it to the UI thread, which prompts the user, sets
 * NeedUpdate and UpdateUrl and closes the window. Any download or parse error closes the window
 * with DialogResult false after a message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;

using System.Diagnostics;

namespace MagnetSearch
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public bool NeedUpdate
        {
            get;
            private set;
        }

        public String UpdateUrl
        {
            get;
            set;
        }

        public UpdateWindow()
        {
            InitializeComponent();
            NeedUpdate = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = App.GetWindowTitle("检查更新");
            m_thread = new Thread(CheckProc);
            m_thread.IsBackground = true;
            // The UI thread's dispatcher is passed in because the worker must not touch the window
            // directly.
            m_thread.Start(System.Windows.Threading.Dispatcher.CurrentDispatcher);
        }

        private void LocalMsgBox(string message)
        {
            MessageBox.Show(message, App.MSGBOX_TITLE, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void ErrorInvoke(string msg)
        {
            LocalMsgBox(msg);
            DialogResult = false;
            Close();
        }

        private void CheckProc(object param)
        {
            Dispatcher dispatcher = param as Dispatcher;
            try
            {
                System.Net.WebClient client = new System.Net.WebClient();
                string strRes = client.DownloadString(string.Format("http://203.0.113.10:8080/MagnetSearch.php?CMD=CHECK_VERSION&CurVersion={0}", App.APP_VERSION));
                // A reply without '|' gives one element, so the URL is passed on as null.
                string[] vecRes = strRes.Split('|');
                dispatcher.BeginInvoke(new Action<string, string>(SuccessInvoke),   
                    vecRes[0],   
                    (vecRes.Length > 1) ? vecRes[1] : null);
            }
            catch
            {
                dispatcher.BeginInvoke(new Action<string>(ErrorInvoke), "检查更新失败！");
            }
        }

        /// <summary>
        /// Status 1 means current; 0 means this version can no longer be used and declining ends
        /// the process; 2 means an optional update. Any other value closes with NeedUpdate false.
        /// </summary>
        private void SuccessInvoke(string strRes, string updateUrl)
        {
            NeedUpdate = false;
            UpdateUrl = updateUrl;
            if (strRes == "1")
            {
                LocalMsgBox("您当前的版本已经是最新版本");
            }
            else if (strRes == "0")
            {
                if (MessageBoxResult.Yes == MessageBox.Show("您现在的版本已无法使用，是否立即更新？", App.MSGBOX_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    NeedUpdate = true;
                }
                else
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                    NeedUpdate = false;
                }
            }
            else if(strRes == "2")
            {
                if (MessageBoxResult.Yes == MessageBox.Show("检查到新版本！是否现在更新？", App.MSGBOX_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    NeedUpdate = true;
                }
                else
                {
                    NeedUpdate = false;
                }
            }
            // Callers read NeedUpdate and UpdateUrl after the window closes; DialogResult is not
            // set on this path.
            Close();
        }

        Thread m_thread;
    }
}
