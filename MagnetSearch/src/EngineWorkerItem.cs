/*
 * Represents one search worker row in the UI: it holds the keyword, the page range and the display
 * state, and wraps a WebCrawler driven by the configured engine. The owner sets WorkEngine,
 * Keyword, StartPage and EndPage, then calls Initialize, which builds the crawler and subscribes
 * to its result and error events. StartCommand switches between StartEngine and StopEngine, and
 * each one that gets past its checks updates colour, status text, button text and IsRunning
 * together. Crawler results update the counters and are passed on through OnRecvAnalyzeResult, and
 * DelCommand asks the owner to remove the row through OnDeleteEvent.
 */
using System;
using MagnetEngine;
using System.Windows.Media;
using System.Windows.Input;

namespace MagnetSearch
{
    public class EngineWorkerItem : BaseViewModel
    {
        #region Private Variables

        /// <summary>
        /// Null until Initialize runs. StartEngine dereferences it, so Initialize must come first;
        /// StopEngine touches it only when IsRunning is true.
        /// </summary>
        WebCrawler m_webCraw;

        SolidColorBrush m_statusColor;
        string m_keyword;
        bool m_isRunning;
        int m_startPage;
        int m_endPage;
        int m_finishedPage;
        string m_statusDes;
        string m_errorDes;
        int m_downCount;

        string m_btnStartText;

        ICommand m_startCommand;
        ICommand m_delCommand;

        #endregion

        #region 构造函数

        /// <summary>
        /// Starts in the same idle state that StopEngine restores: gray, not-started status, no
        /// error, start-button text and zero counters.
        /// </summary>
        public EngineWorkerItem()
        {
            m_statusColor = Brushes.Gray;
            StatusDes = "未启动";
            ErrorDes = null;
            BtnStartText = "启动";
            DownCount = 0;
            FinishedPage = 0;
        }

        #endregion

        #region 外部开放成员

        public AnalyzeEngineBase WorkEngine { get; set; }

        public string WorkerItemGUID { get; set; }

        /// <summary>
        /// Like every setter here, it assigns the value and raises PropertyChanged only when the
        /// value differs, so assigning the same value again raises nothing.
        /// </summary>
        public SolidColorBrush StatusColor
        {
            get { return m_statusColor; }
            set
            {
                if (value != m_statusColor)
                {
                    m_statusColor = value;
                    NotifyPropertyChanged("StatusColor");
                }
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification, so bindings are not refreshed when it
        /// changes.
        /// </summary>
        public int Order { get; set; }

        public string Keyword
        {
            get { return m_keyword; }
            set
            {
                if (value != m_keyword)
                {
                    m_keyword = value;
                    NotifyPropertyChanged("Keyword");
                }
            }
        }

        public bool IsRunning
        {
            get { return m_isRunning; }
            set
            {
                if (value != m_isRunning)
                {
                    m_isRunning = value;
                    NotifyPropertyChanged("IsRunning");
                }
            }
        }

        public int StartPage
        {
            get { return m_startPage; }
            set
            {
                if (value != m_startPage)
                {
                    m_startPage = value;
                    NotifyPropertyChanged("StartPage");
                }
            }
        }

        public int EndPage
        {
            get { return m_endPage; }
            set
            {
                if (value != m_endPage)
                {
                    m_endPage = value;
                    NotifyPropertyChanged("EndPage");
                }
            }
        }

        public int FinishedPage
        {
            get { return m_finishedPage; }
            set
            {
                if (value != m_finishedPage)
                {
                    m_finishedPage = value;
                    NotifyPropertyChanged("FinishedPage");
                }
            }
        }

        public string StatusDes
        {
            get { return m_statusDes; }
            set
            {
                if (value != m_statusDes)
                {
                    m_statusDes = value;
                    NotifyPropertyChanged("StatusDes");
                }
            }
        }

        public string ErrorDes
        {
            get { return m_errorDes; }
            set
            {
                if (value != m_errorDes)
                {
                    m_errorDes = value;
                    NotifyPropertyChanged("ErrorDes");
                }
            }
        }

        public int DownCount
        {
            get { return m_downCount; }
            set
            {
                if (value != m_downCount)
                {
                    m_downCount = value;
                    NotifyPropertyChanged("DownCount");
                }
            }
        }

        public string BtnStartText
        {
            get { return m_btnStartText; }
            set
            {
                if (value != m_btnStartText)
                {
                    m_btnStartText = value;
                    NotifyPropertyChanged("BtnStartText");
                }
            }
        }

        /// <summary>
        /// Created once, on first read; the same command starts or stops the worker depending on
        /// IsRunning.
        /// </summary>
        public ICommand StartCommand
        {
            get
            {
                if (m_startCommand == null)
                {
                    m_startCommand = new RelayCommand(OnHandleStartCommand);
                }
                return m_startCommand;
            }
        }

        public ICommand DelCommand
        {
            get
            {
                if (m_delCommand == null)
                {
                    m_delCommand = new RelayCommand(OnHandleDeleteCommand);
                }
                return m_delCommand;
            }
        }


        /// <summary>
        /// 提交主窗口删除自身
        /// </summary>
        public event Action<string> OnDeleteEvent;

        /// <summary>
        /// 父窗口ViewModel传入的获取搜索结果回调函数
        /// </summary>
        public event Action<AnalyzeResult> OnRecvAnalyzeResult;

        /// <summary>
        /// Passes the current field values to the crawler constructor, so later edits to Keyword,
        /// StartPage or EndPage do not reach this crawler. Each call replaces m_webCraw with a new
        /// crawler.
        /// </summary>
        public void Initialize()
        {
            m_webCraw = new WebCrawler(this.WorkEngine, m_keyword, m_startPage, m_endPage);
            m_webCraw.OnError += m_webCraw_OnError;
            m_webCraw.OnRecvAnalyzeResult += m_webCraw_OnRecvAnalyzeResult;
        }

        #endregion

        #region 私有函数及事件

        /// <summary>
        /// Counts add up across batches: a DownCount of 100 plus a batch of 25 results gives 125.
        /// FinishedPage takes the page the crawler reports, which StartEngine later uses to resume.
        /// </summary>
        void m_webCraw_OnRecvAnalyzeResult(AnalyzeResult obj)
        {
            DownCount += obj.ResultList.Count;
            FinishedPage = obj.PageFinished;
            if (OnRecvAnalyzeResult != null)
            {
                OnRecvAnalyzeResult(obj);
            }
        }

        /// <summary>
        /// When the crawler reports an error, the row turns black with a finished status, keeps the
        /// message in ErrorDes, and sets the button text and IsRunning back to their idle values.
        /// </summary>
        void m_webCraw_OnError(string obj)
        {
            StatusColor = Brushes.Black;
            StatusDes = "搜索完毕";
            ErrorDes = obj;
            BtnStartText = "启动";
            IsRunning = false;
        }

        /// <summary>
        /// Returns early when idle, so it does not touch the crawler before Initialize. Otherwise
        /// it stops the crawler and restores the idle display, clearing any error text.
        /// </summary>
        public void StopEngine()
        {
            if (!IsRunning)
            {
                return;
            }
            m_webCraw.Stop();
            StatusColor = Brushes.Gray;
            StatusDes = "未启动";
            ErrorDes = null;
            BtnStartText = "启动";
            IsRunning = false;
        }

        public void StartEngine()
        {
            if (IsRunning)
            {
                return;
            }

            // Resumes after the last reported page: with FinishedPage 5 the crawler restarts at
            // page 6. With 0, CurrentPage is left as the crawler has it.
            if (FinishedPage > 0)
            {
                m_webCraw.CurrentPage = FinishedPage + 1;
            }
            // If the crawler refuses to start, its LastErrorMsg is shown and nothing else changes,
            // so the row stays idle.
            if (!m_webCraw.Start())
            {
                LocalMsgBox(m_webCraw.LastErrorMsg);
                return;
            }

            StatusColor = Brushes.Green;
            StatusDes = "运行中";
            ErrorDes = null;
            BtnStartText = "停止";
            IsRunning = true;
        }

        private void OnHandleStartCommand(object param)
        {
            if (!IsRunning)
            {
                StartEngine();
            }
            else
            {
                StopEngine();
            }
        }

        private void LocalMsgBox(string message)
        {
            System.Windows.MessageBox.Show(message, App.MSGBOX_TITLE, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Deletion is refused while running. Otherwise the owner receives WorkerItemGUID and does
        /// the removal; with no subscriber, nothing happens.
        /// </summary>
        private void OnHandleDeleteCommand(object param)
        {
            if (IsRunning)
            {
                LocalMsgBox("请先停止引擎才能删除");
                return;
            }

            if (OnDeleteEvent != null)
            {
                OnDeleteEvent(WorkerItemGUID);
            }
        }

        #endregion
    }
}
