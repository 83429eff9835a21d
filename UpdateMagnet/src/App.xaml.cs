using System.Windows;
using System.Threading;

namespace UpdateMagnet
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        #region 常量定义
        public const string APP_VERSION = "1.0";
        public const string MSGBOX_TITLE = "Magnet搜索更新";
        #endregion

        #region 成员变量
        private Mutex m_mutex = null;
        #endregion

        #region 公共方法
        static public string GetAppName()
        {
            return MSGBOX_TITLE;
        }

        static public string GetWindowTitle(string moduleName)
        {
            return MSGBOX_TITLE;
        }
        #endregion

        #region 覆盖实现
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            //防止重复启动
            bool bFirstRun = false;
            // Named mutex shared across processes; bFirstRun is false when another instance
            // already created it, so this one shuts down.
            m_mutex = new Mutex(true, "{7DBAFF16-D3AD-4C4B-85E4-0724E3C9B32D}", out bFirstRun);

            //如果已经运行了一个实例
            if (bFirstRun == false)
            {

                Shutdown();
                return;
            }

            var mw = new MainWindow();
            MainWindow = mw;

            ShutdownMode = ShutdownMode.OnMainWindowClose;
            // ShowDialog blocks until the main window closes, so the mutex is held for the whole
            // session and closed only afterwards.
            mw.ShowDialog();

            m_mutex.Close();
        }
        #endregion
    }
}
