/*
 * Runs the app as a single instance: a named mutex taken at startup detects a running copy, which
 * shows a message and shuts down at once; otherwise the main window is shown modally and the mutex
 * is closed once it returns. Also builds the app name and window titles from the version constant.
 */
using System.Windows;
using ICSharpCode.SharpZipLib.GZip;
using System.Threading;

namespace MagnetSearch
{
    public partial class App : Application
    {
        public const string APP_VERSION = "2.12";
        public const string MSGBOX_TITLE = "Magnet搜索" + APP_VERSION;

        public static string GetAppName()
        {
            return ("Magnet搜索 " + App.APP_VERSION);
        }

        public static string GetWindowTitle(string moduleName)
        {
            return (GetAppName() + " - " + moduleName);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            bool bRes;
            // bRes is true only when this process created the named mutex, so false means another
            // process already holds that name.
            m_mutex = new Mutex(true, "{A55EB74B-0D30-4817-B178-900E10774AD7}", out bRes);
            if (!bRes)
            {
                MessageBox.Show("程序已启动", MSGBOX_TITLE, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }

            MainWindow mainWindow = new MainWindow();
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            // ShowDialog blocks here until the window closes, so the mutex is held for the whole
            // session.
            mainWindow.ShowDialog();
            m_mutex.Close();
        }

        Mutex m_mutex;
    }
}
