/*
 * Lets the user queue search-engine workers for a keyword and page range, gathers their parsed
 * magnet results into one list without duplicates, and lets the user filter, sort, copy, view,
 * delete, save, load and search those results locally. Each worker reports results through
 * OnRecvAnalyzeResult into AddResultList, which turns them into view models, skips links already
 * seen, and passes the named ones to the local database manager. m_resultList and m_resultDict are
 * kept in step: each path that clears the list clears the dictionary too, and deletions remove the
 * matching key. Filtering and sorting are applied to the default collection view over
 * m_resultList, so the list itself keeps insertion order. Window_Loaded builds the view window,
 * help tips, tip timer and a background version check, so those features depend on the window
 * having loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.Net;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace MagnetSearch
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 查看一条磁力链接的详细内容窗口
        /// </summary>
        ViewWindow m_viewWindow = null;
        /// <summary>
        /// 本地数据库管理器
        /// </summary>
        LocalDBManager m_localDBMgr = null;
        /// <summary>
        /// 引擎队列
        /// </summary>
        ObservableCollection<EngineWorkerItem> m_workerList = null;
        /// <summary>
        /// 结果显示列表
        /// </summary>
        ObservableCollection<ResultItemViewModel> m_resultList = null;
        /// <summary>
        /// 结果查重字典，key为磁力链接str
        /// </summary>
        Dictionary<string, string> m_resultDict = null;
        /// <summary>
        /// 用于提示的定时器
        /// </summary>
        DispatcherTimer m_timer;
        /// <summary>
        /// 操作指南数组
        /// </summary>
        List<string> m_helpList = null;
        /// <summary>
        /// 当前操作指南index
        /// </summary>
        int m_helpIndex = 0;
        /// <summary>
        /// 指南渐变动画
        /// </summary>
        DoubleAnimation m_helpAnimation = null;
        /// <summary>
        /// 线程同步事件
        /// </summary>
        ManualResetEvent m_connectEvent = null;

        /// <summary>
        /// Sets up only the collections, grid bindings and change handlers; m_viewWindow, the help
        /// timer and the update check are created later in Window_Loaded, so m_viewWindow is null
        /// until the window has loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            //初始化连接线程同步事件
            m_connectEvent = new ManualResetEvent(false);

            //数据库管理器
            m_localDBMgr = new LocalDBManager();
            // The database manager reports its stored resource count through this event, and the
            // handler writes it straight into a label.
            m_localDBMgr.OnReportDBCount += new Action<long>(m_localDBMgr_OnReportDBCount);

            //引擎队列
            m_workerList = new ObservableCollection<EngineWorkerItem>();
            this.dgWorkers.ItemsSource = m_workerList;

            //初始化结果列表
            m_resultList = new ObservableCollection<ResultItemViewModel>();
            // Keys are lowercased magnet strings; the dictionary mirrors m_resultList so
            // AddResultList can reject duplicates with a hash lookup instead of scanning the list.
            m_resultDict = new Dictionary<string, string>();
            this.dgResults.ItemsSource = m_resultList;

            //初始化引擎选择控件
            this.cmbEngines.ItemsSource = MagnetEngine.EngineManager.Instance.EngineList;

            //监听下载队列和结果显示队列的变化
            m_workerList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(m_workerList_CollectionChanged);
            // Both handlers rewrite a count label on every add, remove or clear, so the labels
            // stay current without explicit calls from the methods that change the lists.
            m_resultList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(m_resultList_CollectionChanged);
        }

        void m_localDBMgr_OnReportDBCount(long resCnt)
        {
            UpdateLocalResCntToUI(resCnt);
        }

        /// <summary>
        /// Below 10,000 the count is shown as plain digits; otherwise it is divided by 10,000 and
        /// given the 万 suffix, with fewer decimals as it grows: 123,456 gives 12.35万, 2,500,000
        /// gives 250.0万, 45,000,000 gives 4500万. A count of 100,000,000 or more matches neither
        /// branch and leaves the label as it was.
        /// </summary>
        private void UpdateLocalResCntToUI(Int64 resCnt)
        {
            //计算本地数据量显示的文字
            if (resCnt < 10000)
            {
                this.lbLocalResCount.Content = resCnt.ToString();
            }
            else if (resCnt >= 10000 && resCnt < 100000000)
            {
                // Dividing as a double keeps the fraction that integer division would drop, e.g.
                // 123,456 becomes 12.3456 rather than 12.
                double downCnt = Convert.ToDouble(resCnt);
                downCnt /= 10000;
                if (resCnt < 1000000)
                {
                    this.lbLocalResCount.Content = downCnt.ToString("F02") + "万";
                }
                else if (resCnt < 10000000)
                {
                    this.lbLocalResCount.Content = downCnt.ToString("F01") + "万";
                }
                else
                {
                    this.lbLocalResCount.Content = downCnt.ToString("F00") + "万";
                }
            }
        }

        void m_resultList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.lbDownCount.Content = "结果数量：" + m_resultList.Count.ToString();
        }

        void m_workerList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.lbEngineCount.Content = "引擎数量：" + m_workerList.Count.ToString();
        }

        /// <summary>
        /// Top-row digits, keypad digits, Backspace, Tab and the left and right arrows pass
        /// through; any other key, Delete included, is marked handled so it never reaches the text
        /// box.
        /// </summary>
        private void NumberOnly_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key < Key.D0 || e.Key > Key.D9))
            {
                if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)) //小键盘
                {
                    return;
                }
                else if (e.Key == Key.Back)
                {
                    return;
                }
                else if (e.Key == Key.Tab || e.Key == Key.Left || e.Key == Key.Right)
                {
                    return;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Compares engine type, keyword and start page only; the end page is ignored, so pages
        /// 1–10 and 1–20 on the same engine with the same keyword count as a match.
        /// </summary>
        private bool FoundSameEngineParam(int engineID, string keyword, int startPage)
        {
            foreach (var tmpWorker in m_workerList)
            {
                if (tmpWorker.WorkEngine.EngineTypeID == engineID && tmpWorker.Keyword == keyword && tmpWorker.StartPage == startPage)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each worker gets a fresh GUID, which is what ei_OnDeleteEvent later matches to remove
        /// it; event hookup, ordering and Initialize are left to the caller.
        /// </summary>
        private EngineWorkerItem CreateWorkerItem(int engineID, string keyword, int startPage, int endPage)
        {
            var engineItem = new EngineWorkerItem()
            {
                Keyword = keyword,
                StartPage = startPage,
                EndPage = endPage,
                WorkerItemGUID = System.Guid.NewGuid().ToString(),
                WorkEngine = MagnetEngine.EngineManager.Instance.CreateEngine(engineID)
            };
            return engineItem;
        }

        private void LocalMsgBox(string message)
        {
            MessageBox.Show(message, App.MSGBOX_TITLE, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Checks run in a fixed order (empty keyword, keyword shorter than two characters, empty
        /// start page, empty end page, start after end), and the first failure shows a message,
        /// focuses the offending box and returns false. For example, start 5 and end 3 fails with
        /// focus on the end page box.
        /// </summary>
        private bool SearchParamsCheck()
        {
            //开始搜索之前做好搜索条件的检查
            var keyword = this.tbKeyword.Text.Trim();
            var strStartPage = this.tbStartPage.Text.Trim();
            var strEndPage = this.tbEndPage.Text.Trim();

            if (keyword == "")
            {
                LocalMsgBox("搜索关键字不能为空!");
                this.tbKeyword.SelectAll();
                this.tbKeyword.Focus();
                return false;
            }
            if (keyword.Length < 2)
            {
                LocalMsgBox("搜索关键字至少为两个字!");
                this.tbKeyword.SelectAll();
                this.tbKeyword.Focus();
                return false;
            }
            if (strStartPage == "")
            {
                LocalMsgBox("起始页不能为空");
                this.tbStartPage.Focus();
                return false;
            }
            if (strEndPage == "")
            {
                LocalMsgBox("结束页不能为空");
                this.tbEndPage.Focus();
                return false;
            }

            // Convert.ToInt32 throws FormatException on non-numeric text and OverflowException on
            // values outside the Int32 range.
            int startPage = Convert.ToInt32(strStartPage);
            int endPage = Convert.ToInt32(strEndPage);
            if (startPage > endPage)
            {
                LocalMsgBox("结束页不能小于开始页");
                this.tbEndPage.SelectAll();
                this.tbEndPage.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the inputs again after validation, warns when an equivalent worker already exists,
        /// then builds, numbers, initializes and appends a new worker.
        /// </summary>
        private void btnAddEngine_Click(object sender, RoutedEventArgs e)
        {
            //检查添加引擎的检查条件
            if (false == SearchParamsCheck())
            {
                return;
            }
            //已经有相同引擎和参数的就提示
            var keyword = this.tbKeyword.Text.Trim();
            var strStartPage = this.tbStartPage.Text.Trim();
            var strEndPage = this.tbEndPage.Text.Trim();
            var startPage = Convert.ToInt32(strStartPage);
            var endPage = Convert.ToInt32(strEndPage);
            var engineID = (int)this.cmbEngines.SelectedValue;
            if (FoundSameEngineParam(engineID, keyword, startPage))
            {
                // Choosing Cancel abandons the add; OK adds the duplicate anyway.
                if (MessageBoxResult.Cancel == MessageBox.Show("已经添加了有相同参数的引擎，您将会搜索到相同内容，确定要添加吗？", App.MSGBOX_TITLE, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
                {
                    return;
                }
            }
            //没有相同的引擎，就在下载队列中添加一个下载引擎
            var engineItem = CreateWorkerItem(engineID, keyword, startPage, endPage);
            // These two handlers are how the worker later removes itself from the queue and
            // delivers parsed pages to the result list.
            engineItem.OnDeleteEvent += new Action<string>(ei_OnDeleteEvent);
            engineItem.OnRecvAnalyzeResult += new Action<MagnetEngine.AnalyzeResult>(ei_OnRecvAnalyzeResult);
            //设置引擎在队列中的次序
            if (m_workerList.Count == 0)
            {
                // Order is one more than the last worker's Order rather than the list count, so
                // numbers keep rising after removals: with orders 1, 2, 3, removing 2 leaves 1, 3
                // and the next worker gets 4.
                engineItem.Order = 1;
            }
            else
            {
                engineItem.Order = m_workerList[m_workerList.Count - 1].Order + 1;
            }

            //初始化并添加到引擎队列
            engineItem.Initialize();
            // Adding raises CollectionChanged, which refreshes the engine count label.
            m_workerList.Add(engineItem);
            this.dgWorkers.ScrollIntoView(engineItem);
        }

        /// <summary>
        /// Merges one parsed page from a worker and then scrolls to the last entry of the
        /// underlying list, which is the newest item added.
        /// </summary>
        void ei_OnRecvAnalyzeResult(MagnetEngine.AnalyzeResult analyzeResult)
        {
            //主窗口显示下载结果，子窗口分析完之后，会把结果交给主窗口
            AddResultList(analyzeResult.ResultList);
            //滚动到最新一条结果
            if (m_resultList.Count > 0)
            {
                this.dgResults.ScrollIntoView(m_resultList[m_resultList.Count - 1]);
            }
        }

        /// <summary>
        /// Deduplication uses the lowercased ResultContent, and the dictionary is updated as each
        /// item is added, so repeats inside the same batch are skipped too. Names lose CR and LF
        /// and are trimmed; a name of two characters or fewer is replaced by the current keyword.
        /// Only items whose final name has at least two characters go to the database manager, so
        /// with an empty keyword box a short-named item is shown but not stored. btnReadFile_Click
        /// also feeds loaded files through this method.
        /// </summary>
        private void AddResultList(List<MagnetEngine.ResultItem> resultItemList)
        {
            //for search
            List<ResultItemViewModel> saveResultItemList = new List<ResultItemViewModel>();

            //处理分析后的结果，考虑到每个搜索引擎都有自己的结果格式，需要将多样的结果转变为统一的类型
            foreach (var analyzeItem in resultItemList)
            {
                if (false == m_resultDict.ContainsKey(analyzeItem.ResultContent.ToLower()))
                {
                    var item = new ResultItemViewModel();
                    item.ResultContent = analyzeItem.ResultContent.ToLower();
                    item.ResultDate = analyzeItem.ResultDate;
                    item.ResultFileCnt = analyzeItem.ResultCount;
                    item.ResultFormat = analyzeItem.ResultFormat;
                    item.ResultName = analyzeItem.ResultName.Replace("\r", "").Replace("\n", "").Trim();

                    item.ResultSize = analyzeItem.ResultSize;
                    item.ResultSizeDes = analyzeItem.ResultSizeDes;
                    if (item.ResultName.Length <= 2)
                    {
                        item.ResultName = this.tbKeyword.Text.Trim();
                    }

                    m_resultList.Add(item);
                    // Registering the key right away makes a second copy later in the same batch
                    // fail the ContainsKey check above.
                    m_resultDict.Add(analyzeItem.ResultContent.ToLower(), analyzeItem.ResultContent.ToLower());

                    //for search
                    if (item.ResultName.Length >= 2)
                    {
                        saveResultItemList.Add(item);
                    }
                }
            }

            //for search
            m_localDBMgr.AddToTask(saveResultItemList);
        }

        /// <summary>
        /// Removes the first worker whose GUID matches and stops; a GUID that is not in the queue
        /// removes nothing.
        /// </summary>
        void ei_OnDeleteEvent(string guid)
        {
            //引擎删除自己在队列里面的那一个
            for (int i = 0; i < m_workerList.Count; i++)
            {
                if (guid == m_workerList[i].WorkerItemGUID)
                {
                    m_workerList.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Maps a size-unit combo index to a byte multiplier: 0 is 2^30, 1 is 2^20, 2 is 2^10, and
        /// any other index, including -1 for no selection, is 1. For example index 1 with an entry
        /// of 5 gives 5,242,880 bytes.
        /// </summary>
        private long UnitFromCmbIndex(int index)
        {
            if (index == 0)
            {
                return 1073741824;
            }
            else if (index == 1)
            {
                return 1048576;
            }
            else if (index == 2)
            {
                return 1024;
            }
            return 1;
        }

        /// <summary>
        /// With the filter set to null the view shows every row of m_resultList again.
        /// </summary>
        private void ClearFilter()
        {
            ICollectionView cv = CollectionViewSource.GetDefaultView(m_resultList);
            cv.Filter = null;
        }

        /// <summary>
        /// Pushes a nested dispatcher loop that runs until a Background-priority callback clears
        /// the frame's Continue flag, so all queued work of higher priority, such as layout,
        /// rendering and input, is processed before this returns.
        /// </summary>
        private static void DoEvents()
        {
            DispatcherFrame df = new DispatcherFrame(true);
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(
                arg =>
                {
                    var f = arg as DispatcherFrame;
                    f.Continue = false;
                }
                ), df);
            Dispatcher.PushFrame(df);
        }

        /// <summary>
        /// Rebuilds the view filter from the current controls. The name filter applies only when
        /// its box is checked and the text is not empty, and it uses case-sensitive Contains on
        /// ResultName. The size filter applies only when its box is checked, both bounds are filled
        /// and the lower bound is not above the upper one; otherwise it is off without any message.
        /// Example: 700 of unit 1 up to 2 of unit 0 gives 734,003,200 to 2,147,483,648 bytes.
        /// </summary>
        private void DoFilter()
        {
            //生成搜索条件
            string keyword = null;
            if (this.chkKeyName.IsChecked == true)
            {
                keyword = this.tbSearchKeyName.Text.Trim();
                if (keyword == "")
                {
                    keyword = null;
                }
            }

            string strFromSize = null;
            string strToSize = null;
            Int64 fileSizeFrom = 0;
            Int64 fileSizeTo = Int64.MaxValue;
            bool bFilterFileSize = false;
            if (this.chkFileSize.IsChecked == true)
            {
                strFromSize = this.tbFromSize.Text.Trim();
                strToSize = this.tbToSize.Text.Trim();

                if (strFromSize != "" && strToSize != "")
                {
                    // Each bound is multiplied by its own unit, so the two ends can use different
                    // units.
                    fileSizeFrom = UnitFromCmbIndex(this.cmbFromSize.SelectedIndex) * Convert.ToInt64(strFromSize);
                    fileSizeTo = UnitFromCmbIndex(this.cmbToSize.SelectedIndex) * Convert.ToInt64(strToSize);
                    if (fileSizeFrom <= fileSizeTo)
                    {
                        bFilterFileSize = true;
                    }
                }
            }

            //把滚动条滚到顶部，为了避免万一滚动条不会置顶
            if (m_resultList.Count > 0)
            {
                // Scrolling to the first row and pumping pending dispatcher work before the filter
                // is replaced lets a scroll still in progress finish before the rows change.
                this.dgResults.ScrollIntoView(m_resultList[0]);
                //为了处理滚动条正在滚动中，列表可能会出现错误的效果，通过先刷新，再应用过滤器的方案来处理。
                DoEvents();
            }

            //重新生成过滤器
            ICollectionView cv = CollectionViewSource.GetDefaultView(m_resultList);
            // The lambda captures the local values, so later edits to the text boxes have no
            // effect until DoFilter runs again; assigning Filter makes the view refresh.
            cv.Filter = param =>
                {
                    ResultItemViewModel item = param as ResultItemViewModel;

                    if (keyword != null && false == item.ResultName.Contains(keyword))
                    {
                        return false;
                    }
                    if (bFilterFileSize)
                    {
                        // An item with size 0 is excluded whenever the size filter is on, even
                        // when the lower bound is 0.
                        if (item.ResultSize == 0) //如果文件大小为0,如果已经进行了大小过滤则返回false
                        {
                            return false;
                        }
                        if (item.ResultSize < fileSizeFrom || item.ResultSize > fileSizeTo)
                        {
                            return false;
                        }
                    }

                    return true;
                };
            //无论如何都要通知UI刷新
            if (m_resultList.Count > 0)
            {
                // Asks the grid to lay out its rows again after the view has changed.
                this.dgResults.InvalidateArrange();
            }
        }

        /// <summary>
        /// Removes every sort description from the view, which shows rows in list order again.
        /// </summary>
        private void ClearSort()
        {
            ICollectionView cv = CollectionViewSource.GetDefaultView(m_resultList);
            cv.SortDescriptions.Clear();
        }

        /// <summary>
        /// Always clears the existing sort first, so at most one sort description is active. Field
        /// index 0 to 3 picks name, format, date or size, and any other index keeps the size
        /// default; sort index 0 is ascending and anything else is descending.
        /// </summary>
        private void DoSort()
        {
            bool bSort = false;

            int fieldIndex = this.cmbSortFields.SelectedIndex;
            int sortIndex = this.cmbSortType.SelectedIndex;
            if (this.chkSort.IsChecked == true)
            {
                bSort = true;
            }

            //生成过滤器
            ICollectionView cv = CollectionViewSource.GetDefaultView(m_resultList);
            cv.SortDescriptions.Clear();

            if (bSort) //开始过滤
            {
                ListSortDirection sortDirection = sortIndex == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending;
                SortDescription sd = new SortDescription("ResultSize", sortDirection);
                switch (fieldIndex)
                {
                    case 0: //文件名
                        sd = new SortDescription("ResultName", sortDirection);
                        break;
                    case 1: //文件格式
                        sd = new SortDescription("ResultFormat", sortDirection);
                        break;
                    case 2: //收录时间
                        sd = new SortDescription("ResultDate", sortDirection);
                        break;
                    case 3: //文件大小
                        sd = new SortDescription("ResultSize", sortDirection);
                        break;
                }

                cv.SortDescriptions.Add(sd);
            }
        }

        /// <summary>
        /// Besides returning true it shows the stop-first message itself, so callers only need to
        /// return.
        /// </summary>
        private bool IsEngineRunning()
        {
            foreach (var tmpWorker in m_workerList)
            {
                if (tmpWorker.IsRunning)
                {
                    LocalMsgBox("请先停止下载！");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Refuses while any worker runs or when nothing is selected. The selected GUIDs go into a
        /// set, and the list is walked from the end so RemoveAt does not shift rows that are still
        /// to be checked. The dictionary key removed is ResultContent, which AddResultList stored
        /// lowercased, so the keys match for rows added that way.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (IsEngineRunning())
            {
                return;
            }

            if (this.dgResults.SelectedItems == null || this.dgResults.SelectedItems.Count == 0)
            {
                return;
            }

            Dictionary<string, string> selItems = new Dictionary<string, string>();
            foreach (ResultItemViewModel item in this.dgResults.SelectedItems)
            {
                selItems.Add(item.GUID, item.GUID);
            }

            for (int i = m_resultList.Count - 1; i >= 0; i--)
            {
                if (selItems.ContainsKey(m_resultList[i].GUID))
                {
                    m_resultDict.Remove(m_resultList[i].ResultContent);
                    m_resultList.RemoveAt(i);
                }
            }
        }

        private string GetDataFolderPath()
        {
            // The Data folder sits under the application base directory and is created on first
            // use; both the save and open dialogs start there.
            string dataFolderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            if (System.IO.Directory.Exists(dataFolderPath) == false)
            {
                System.IO.Directory.CreateDirectory(dataFolderPath);
            }
            return dataFolderPath;
        }

        /// <summary>
        /// Refuses while workers run or when there are no results, then proposes a file name built
        /// from the keyword and the current time.
        /// </summary>
        private void btnSaveFile_Click(object sender, RoutedEventArgs e)
        {
            if (IsEngineRunning())
            {
                return;
            }

            if (this.m_resultList.Count == 0)
            {
                LocalMsgBox("没有任何要保存的数据!");
                return;
            }

            //搜索结果只保存到软件目录下的Data文件夹中
            string dataFolderPath = GetDataFolderPath();

            //弹出保存对话框，进行确认
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "Magnet Database(*.mgnet)|*.mgnet";
            sfd.InitialDirectory = dataFolderPath;
            // The "u" pattern ends in 'Z' and contains colons; the Z is trimmed and the colons
            // become underscores, because colons are not allowed in Windows file names.
            string dtNow = DateTime.Now.ToString("u");
            dtNow = dtNow.TrimEnd(new char[] { 'Z' });
            dtNow = dtNow.Replace(":", "_");
            sfd.FileName = string.Format("{0}_搜索结果_{1}.mgnet", this.tbKeyword.Text, dtNow);
            if (sfd.ShowDialog() == true)
            {
                //序列化ResultItemModel链表，保存到文件
                MemoryStream mStream = new MemoryStream();
                BinaryFormatter formatter = new BinaryFormatter();
                // The root object is a List of ResultItem, which is the exact type
                // btnReadFile_Click casts to on loading.
                formatter.Serialize(mStream, ResultVMToModel());
                byte[] buffer = mStream.ToArray();
                mStream.Close();

                File.WriteAllBytes(sfd.FileName, buffer);

                LocalMsgBox("保存成功！");
            }
        }

        /// <summary>
        /// Walks the underlying list rather than the view, so rows hidden by a filter are still
        /// saved and items are written in insertion order whatever sort is active.
        /// </summary>
        private List<MagnetEngine.ResultItem> ResultVMToModel()
        {
            List<MagnetEngine.ResultItem> resList = new List<MagnetEngine.ResultItem>();
            foreach (var item in this.m_resultList)
            {
                resList.Add(item.ToResultItem());
            }
            return resList;
        }

        /// <summary>
        /// 读取结果文件时只允许结果数据类型的反序列化绑定器
        /// </summary>
        private sealed class ResultFileBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Resolves the requested type and returns it only when it is ResultItem, a List or
            /// array of ResultItem, a primitive, an enum, string, DateTime, TimeSpan or decimal;
            /// any other type, or a name that does not resolve, throws SerializationException,
            /// which btnReadFile_Click's catch turns into a failure message.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), false);
                if (type != null)
                {
                    if (type == typeof(MagnetEngine.ResultItem)
                        || type == typeof(List<MagnetEngine.ResultItem>)
                        || type == typeof(MagnetEngine.ResultItem[])
                        || type.IsPrimitive
                        || type.IsEnum
                        || type == typeof(string)
                        || type == typeof(DateTime)
                        || type == typeof(TimeSpan)
                        || type == typeof(decimal))
                    {
                        return type;
                    }
                }
                throw new System.Runtime.Serialization.SerializationException("不支持的数据类型");
            }
        }

        /// <summary>
        /// Loads a saved file and merges it into the current results through AddResultList, so rows
        /// already on screen are skipped and new rows are also passed to the database manager.
        /// </summary>
        private void btnReadFile_Click(object sender, RoutedEventArgs e)
        {
            if (IsEngineRunning())
            {
                return;
            }

            //搜索结果只保存到软件目录下的Data文件夹中
            string dataFolderPath = GetDataFolderPath();

            //弹出打开对话框，进行确认
            Microsoft.Win32.OpenFileDialog sfd = new Microsoft.Win32.OpenFileDialog();
            sfd.Filter = "Magnet Database(*.mgnet)|*.mgnet";
            sfd.InitialDirectory = dataFolderPath;
            if (sfd.ShowDialog() == true)
            {
                //读出硬盘数据，反序列化成检索模型数据列表，添加进界面
                try
                {
                    var content = File.ReadAllBytes(sfd.FileName);
                    MemoryStream mStream = new MemoryStream(content);
                    BinaryFormatter formatter = new BinaryFormatter();
                    // The binder must be set before Deserialize so that every type in the stream
                    // is checked while it is being read.
                    formatter.Binder = new ResultFileBinder();
                    // If the root object is another allowed type the cast throws
                    // InvalidCastException, which is handled by the same catch below.
                    var resList = (List<MagnetEngine.ResultItem>)formatter.Deserialize(mStream);
                    mStream.Close();

                    AddResultList(resList);
                }
                catch (Exception)
                {
                    // Read, format, type and cast errors all end here with one generic message.
                    LocalMsgBox("读取文件失败！");
                }
            }
        }

        /// <summary>
        /// Refuses while workers run, does nothing on an empty list, and asks for confirmation; the
        /// list and the dictionary are cleared together.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (IsEngineRunning())
            {
                return;
            }

            if (this.m_resultList.Count == 0)
            {
                return;
            }

            if (MessageBoxResult.Cancel == MessageBox.Show("您确认要清空所有记录吗？", App.MSGBOX_TITLE, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
            {
                return;
            }

            this.m_resultList.Clear();
            this.m_resultDict.Clear();
        }

        /// <summary>
        /// Joins the ResultContent of the selected rows with CRLF in selection order, e.g. two rows
        /// give "a\r\nb"; with no selection it returns an empty string, which callers treat as
        /// nothing selected.
        /// </summary>
        private string GetSelectedText()
        {
            //取出选择记录的磁力连接
            var strRes = "";
            foreach (ResultItemViewModel item in this.dgResults.SelectedItems)
            {
                if (strRes != "")
                {
                    strRes += "\r\n";
                }
                strRes += item.ResultContent;
            }
            return strRes;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            var strCopyData = GetSelectedText();
            if (strCopyData != "")
            {
                try
                {
                    // Clipboard.SetText can throw when another process holds the clipboard; such
                    // errors are ignored and nothing is copied.
                    Clipboard.SetText(strCopyData);
                }
                catch
                {
                }
            }
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            var strCopyData = GetSelectedText();
            if (strCopyData == "")
            {
                LocalMsgBox("请选择要查看的记录");
                return;
            }
            //查看选中的记录的详细磁力连接
            m_viewWindow.ShowText(strCopyData);
        }

        /// <summary>
        /// Each key is checked in its own if: Ctrl+C copies, Ctrl+S saves, V with or without
        /// modifiers opens the viewer, Ctrl+Delete clears everything and Delete alone removes the
        /// selection.
        /// </summary>
        private void dgResults_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C) //处理复制快捷键
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    if (this.dgResults.SelectedItems != null && this.dgResults.SelectedItems.Count > 0)
                    {
                        btnCopy_Click(null, null);
                    }
                }
            }
            if (e.Key == Key.S) //处理保存快捷键
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    btnSaveFile_Click(null, null);
                }
            }
            if (e.Key == Key.V) //处理V键快速查看
            {
                if (this.dgResults.SelectedItems != null && this.dgResults.SelectedItems.Count > 0)
                {
                    btnView_Click(null, null);
                }
            }
            if (e.Key == Key.Delete)
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    // Items counts the rows of the filtered view, but the clear it triggers also
                    // removes rows the filter hides.
                    if (this.dgResults.Items.Count > 0)
                    {
                        btnClear_Click(null, null);
                    }
                }
                else if (this.dgResults.SelectedItems != null && this.dgResults.SelectedItems.Count > 0)
                {
                    btnDelete_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Cancel keeps the window open; otherwise the database manager is stopped before the
        /// window closes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (MessageBoxResult.Cancel == MessageBox.Show("您确定要退出吗？", App.MSGBOX_TITLE, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
            {
                e.Cancel = true;
                return;
            }

            m_localDBMgr.Stop();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化主题，创建子窗口
            this.Title = App.GetAppName();
            m_viewWindow = new ViewWindow();
            m_viewWindow.Owner = this;

            m_helpList = new List<string>();
            m_helpList.Add("您可以按CTRL+C复制选中记录");
            m_helpList.Add("您可以按V键快速查看记录");
            m_helpList.Add("您可以按DELETE键删除选中记录");
            m_helpList.Add("您可以按CTRL+S将查询结果保存到文件");
            m_helpList.Add("您可以按CTRL+R读取一个文件");
            m_helpList.Add("您可以在结果列表上使用右键菜单操作");
            m_helpList.Add("很多操作必须在引擎停止的情况下进行");
            m_helpList.Add("您可以选择相同的引擎，搜索不同的关键字");
            // Nine tips; at one every 20 seconds a full cycle takes three minutes.
            m_helpList.Add("引擎数量取决于您计算机的带宽和计算能力");

            //初始化指南渐变动画
            m_helpAnimation = new DoubleAnimation();
            m_helpAnimation.From = 0.0;
            m_helpAnimation.To = 1.0;
            // HoldEnd keeps the label at full opacity after the 1.3-second fade-in ends, until the
            // next tick starts the fade again from 0.
            m_helpAnimation.FillBehavior = FillBehavior.HoldEnd;
            m_helpAnimation.DecelerationRatio = 0.33;
            m_helpAnimation.AccelerationRatio = 0.33;
            m_helpAnimation.Duration = TimeSpan.FromSeconds(1.3);

            //初始化定时器，用于刷新操作指南
            m_timer = new System.Windows.Threading.DispatcherTimer();
            m_timer.Interval = TimeSpan.FromSeconds(20);
            m_timer.Tick += new EventHandler(m_timer_Tick);
            m_timer.Start();

            // The thread is a background thread so it cannot keep the process alive, and it
            // receives the UI dispatcher so it can post its result back to the UI thread.
            new Thread(CheckUpdateProc) { IsBackground = true }.Start(Dispatcher.CurrentDispatcher);

            // Init runs before the count is read; any error while reading the count is ignored and
            // the label is left as it was.
            m_localDBMgr.Init();
            try
            {
                UpdateLocalResCntToUI(m_localDBMgr.GetResourceCount());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the worker thread: downloads a status string and splits it on '|' into a status
        /// code and an optional update URL. All UI work goes through disp.BeginInvoke, and any
        /// failure posts ErrorInvoke instead.
        /// </summary>
        private void CheckUpdateProc(object param)
        {
            Dispatcher disp = param as Dispatcher;
            try
            {
                WebClient wc = new WebClient();
                var strRes = wc.DownloadString(string.Format("http://203.0.113.10:8080/MagnetSearch.php?CMD=CHECK_VERSION&CurVersion={0}", App.APP_VERSION));
                var temps = strRes.Split(new char[] { '|' });
                // A reply of "2|x" calls SuccessInvoke("2", "x"); a reply with no '|', such as
                // "1", passes null as the URL.
                disp.BeginInvoke(new Action<string, string>(SuccessInvoke), new object[] { temps[0], temps.Length<=1? null : temps[1] });
            }
            catch
            {
                disp.BeginInvoke(new Action<string>(ErrorInvoke), new object[] { "检查更新失败！" });
            }
        }

        private void ErrorInvoke(string msg)
        {
        }

        /// <summary>
        /// "1" does nothing. "0" forces a choice: Yes starts the update and No kills this process.
        /// "2" offers an optional update that can be declined. Any other code does nothing because
        /// bUpdate stays false.
        /// </summary>
        private void SuccessInvoke(string strRes, string updateUrl)
        {
            bool bUpdate = false;
            if (strRes == "1") //版本正确
            {
                return;
            }
            else if (strRes == "0") //强制更新
            {
                if (MessageBoxResult.Yes == MessageBox.Show("您现在的版本已无法使用，是否立即更新？", App.MSGBOX_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    bUpdate = true;
                }
                else
                {
                    Process.GetCurrentProcess().Kill();
                    return;
                }
            }
            else if (strRes == "2") //提示更新
            {
                if (MessageBoxResult.Yes == MessageBox.Show("检查到新版本！是否现在更新？", App.MSGBOX_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    bUpdate = true;
                }
                else
                {
                    return;
                }
            }

            // Kills every other process with this program's name, never the current one, and then
            // starts UpdateProxy.exe from the base directory with the URL as its argument; this
            // process keeps running afterwards.
            if (bUpdate)
            {
                //起动更新程序，并且结束本程序的其他进程
                var curProc = Process.GetCurrentProcess();
                Process[] procs = Process.GetProcessesByName("MagnetSearch");
                if (procs != null)
                {
                    foreach (var item in procs)
                    {
                        if (item.Id != curProc.Id)
                        {
                            item.Kill();
                        }
                    }
                }

                var updateProxyPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateProxy.exe");
                Process.Start(updateProxyPath, updateUrl);
            }
        }

        /// <summary>
        /// Expects exactly two '|'-separated parts and returns -2 otherwise. It returns 0 when both
        /// the server app version and the engine version are newer, 1 when only the app version is
        /// newer, 2 when only the engine version is newer, and -1 when neither is. The versions are
        /// compared as strings, so "1.10" sorts before "1.9".
        /// </summary>
        private int GetVersionResult(string strVersion)
        {
            var strVers = strVersion.Split(new char[] { '|' });
            int retRes = -2;
            if (strVers.Length == 2)
            {
                var serVer = strVers[0];
                var downloadVer = strVers[1];

                bool bMustUpdate = false;
                if (string.Compare(App.APP_VERSION, serVer) < 0)
                {
                    bMustUpdate = true;
                }

                bool bNeedUpdate = false;
                if (string.Compare(MagnetEngine.EngineManager.ENGINE_VERSION, downloadVer) < 0)
                {
                    bNeedUpdate = true;
                }

                if (bMustUpdate && bNeedUpdate != false)
                {
                    retRes = 0;
                }
                else if (bMustUpdate)
                {
                    retRes = 1;
                }
                else if (bNeedUpdate)
                {
                    retRes = 2;
                }
                else
                {
                    retRes = -1;
                }
            }
            return retRes;
        }

        /// <summary>
        /// Starts the fade-in, shows the current tip and moves the index on, wrapping after the
        /// last entry back to 0.
        /// </summary>
        void m_timer_Tick(object sender, EventArgs e)
        {
            //启动操作指南渐变动画
            this.lbHelp.BeginAnimation(Label.OpacityProperty, m_helpAnimation);
            //委托进程显示指南区域
            this.lbHelp.Content = "操作提示：" + m_helpList[m_helpIndex];
            //调整下一条指南数组
            m_helpIndex++;
            if (m_helpIndex > m_helpList.Count - 1)
            {
                m_helpIndex = 0;
            }
        }

        private void dgResults_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //双击查看选中的记录
            if (this.dgResults.SelectedItems != null && this.dgResults.SelectedItems.Count > 0)
            {
                btnView_Click(null, null);
            }
        }

        /// <summary>
        /// Handled in the window's preview event so Ctrl+R opens a file whichever control has
        /// focus.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.R) //处理打开快捷键
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    btnReadFile_Click(null, null);
                }
            }
        }

        private void lbHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click shows the next tip at once; the timer is not restarted, so the next
            // automatic change still follows its own 20-second schedule.
            m_timer_Tick(null, null);
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Shows the update dialog modally; when it reports that an update is needed, it performs
        /// the same kill-others-and-launch-updater steps as SuccessInvoke, using the dialog's URL.
        /// </summary>
        private void CheckUpdate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UpdateWindow uw = new UpdateWindow();
            uw.Owner = this;
            uw.ShowDialog();
            if (uw.NeedUpdate)
            {
                var curProc = Process.GetCurrentProcess();

                Process[] procs = Process.GetProcessesByName("MagnetSearch");
                if (procs != null)
                {
                    foreach (var item in procs)
                    {
                        if (item.Id != curProc.Id)
                        {
                            item.Kill();
                        }
                    }
                }

                var updateProxyPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateProxy.exe");
                Process.Start(updateProxyPath, uw.UpdateUrl);
            }
        }

        /// <summary>
        /// Refuses while any worker runs, then calls Reset, which clears workers, results, filters
        /// and sorting and sets the pages to 1 and 999 while keeping the keyword text. It then adds
        /// one worker per known engine with those inputs and starts them all.
        /// </summary>
        private void OneKeyAdd_Click(object sender, RoutedEventArgs e)
        {
            //检查是否有引擎正在运行
            bool bRunning = false;
            foreach (var item in m_workerList)
            {
                if (item.IsRunning)
                {
                    bRunning = true;
                    break;
                }
            }

            if (bRunning)
            {
                LocalMsgBox("请先停止下载！");
                return;
            }

            Reset();

            if (m_workerList.Count > 0)
            {
                LocalMsgBox("您必须先清空引擎列表！");
                return;
            }

            if (false == SearchParamsCheck())
            {
                return;
            }

            // The inputs are read again on each pass, which gives the same values every time
            // because nothing changes them inside the loop.
            foreach (var item in MagnetEngine.EngineManager.Instance.EngineList)
            {
                var keyword = this.tbKeyword.Text.Trim();
                var strStartPage = this.tbStartPage.Text.Trim();
                var strEndPage = this.tbEndPage.Text.Trim();
                var startPage = Convert.ToInt32(strStartPage);
                var endPage = Convert.ToInt32(strEndPage);
                var engineID = item.EngineID;

                var engineItem = CreateWorkerItem(engineID, keyword, startPage, endPage);
                engineItem.OnDeleteEvent += new Action<string>(ei_OnDeleteEvent);
                engineItem.OnRecvAnalyzeResult += new Action<MagnetEngine.AnalyzeResult>(ei_OnRecvAnalyzeResult);
                //设置引擎在队列中的次序
                if (m_workerList.Count == 0)
                {
                    engineItem.Order = 1;
                }
                else
                {
                    engineItem.Order = m_workerList[m_workerList.Count - 1].Order + 1;
                }

                //初始化并添加到引擎队列
                engineItem.Initialize();
                m_workerList.Add(engineItem);
                this.dgWorkers.ScrollIntoView(engineItem);
            }

            OneKeyStart_Click(null, null);
        }

        private void OneKeyStart_Click(object sender, RoutedEventArgs e)
        {
            // Only idle workers are started, so a second click leaves running ones alone; the run
            // indicator is started either way.
            foreach (var item in m_workerList)
            {
                if (!item.IsRunning)
                {
                    item.StartEngine();
                }
            }
            c_runIndicator.Start();
        }

        private void OneKeyStop_Click(object sender, RoutedEventArgs e)
        {
            // Only running workers are stopped; the run indicator is stopped even when none were
            // running.
            foreach (var item in m_workerList)
            {
                if (item.IsRunning)
                {
                    item.StopEngine();
                }
            }
            c_runIndicator.Stop();
        }

        /// <summary>
        /// Asks once if any worker is running, stops every running worker and clears the queue
        /// directly rather than through each worker's delete event.
        /// </summary>
        private void OneKeyRemove_Click(object sender, RoutedEventArgs e)
        {
            //检查引擎队列中是否有引擎在运行
            foreach (var item in m_workerList)
            {
                if (item.IsRunning)
                {
                    if (MessageBoxResult.Cancel == MessageBox.Show("有引擎正在运行，确定要清空吗？", App.MSGBOX_TITLE, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
                    {
                        return;
                    }
                    break;
                }
            }

            foreach (var item in m_workerList)
            {
                if (item.IsRunning)
                {
                    item.StopEngine();
                }
            }

            m_workerList.Clear();
        }

        /// <summary>
        /// Stops workers before clearing the queue and resets the inputs to their defaults. The
        /// view's sort and filter are cleared directly, because setting IsChecked from code does
        /// not raise the check boxes' Click handlers.
        /// </summary>
        private void Reset()
        {
            //停止所有的引擎
            foreach (var item in m_workerList)
            {
                if (item.IsRunning)
                {
                    item.StopEngine();
                }
            }
            //清空引擎队列
            m_workerList.Clear();
            //清空结果队列
            m_resultList.Clear();
            m_resultDict.Clear();
            //重置输入条件控件到默认值
            this.cmbEngines.SelectedIndex = 0;
            this.tbStartPage.Text = "1";
            this.tbEndPage.Text = "999";
            this.tbKeyword.SelectAll();
            this.tbKeyword.Focus();
            ClearSort();
            ClearFilter();
            //重置过滤排序控件到默认值
            this.chkFileSize.IsChecked = false;
            this.chkKeyName.IsChecked = false;
            this.chkSort.IsChecked = false;
        }

        private void OneKeyReset_Click(object sender, RoutedEventArgs e)
        {
            if( MessageBoxResult.Cancel == MessageBox.Show("确定要复位所有操作吗？", App.MSGBOX_TITLE, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
            {
                return;
            }
            Reset();
        }

        /// <summary>
        /// Refuses to turn on with empty filter text, unchecking the box again. Both branches call
        /// DoFilter, which reads the box state, so unchecking rebuilds the filter without the name
        /// condition.
        /// </summary>
        private void chkKeyName_Click(object sender, RoutedEventArgs e)
        {
            //过滤文件名的逻辑，根据当前过滤条件刷新列表
            if (this.chkKeyName.IsChecked == true)
            {
                var keyword = this.tbSearchKeyName.Text.Trim();
                if (keyword == "")
                {
                    this.chkKeyName.IsChecked = false;
                    LocalMsgBox("请输入要过滤的关键字!");
                    this.tbSearchKeyName.Focus();
                    return;
                }

                DoFilter();
            }
            else
            {
                DoFilter();
            }
        }

        /// <summary>
        /// Checks that both bounds are filled and that the lower one is not above the upper one
        /// before filtering; DoFilter then repeats the calculation from the controls. Example: 1 of
        /// unit 0 against 500 of unit 1 gives 1,073,741,824 &gt; 524,288,000 and is refused.
        /// </summary>
        private void chkFileSize_Click(object sender, RoutedEventArgs e)
        {
            //过滤文件大小的逻辑，根据当前过滤条件刷新列表
            if (this.chkFileSize.IsChecked == true)
            {
                string strFromSize = null;
                string strToSize = null;
                Int64 fileSizeFrom = 0;
                Int64 fileSizeTo = Int64.MaxValue;

                strFromSize = this.tbFromSize.Text.Trim();
                strToSize = this.tbToSize.Text.Trim();
                if (strFromSize == "")
                {
                    this.chkFileSize.IsChecked = false;
                    LocalMsgBox("请输入文件大小下限");
                    this.tbFromSize.Focus();
                    return;
                }
                if (strToSize == "")
                {
                    this.chkFileSize.IsChecked = false;
                    LocalMsgBox("请输入文件大小上限");
                    this.tbToSize.Focus();
                    return;
                }

                fileSizeFrom = UnitFromCmbIndex(this.cmbFromSize.SelectedIndex) * Convert.ToInt64(strFromSize);
                fileSizeTo = UnitFromCmbIndex(this.cmbToSize.SelectedIndex) * Convert.ToInt64(strToSize);
                if (fileSizeFrom > fileSizeTo)
                {
                    this.chkFileSize.IsChecked = false;
                    LocalMsgBox("文件大小的下限不能超过上限");
                    this.tbFromSize.Focus();
                    return;
                }

                DoFilter();
            }
            else
            {
                DoFilter();
            }
        }

        private void chkSort_Click(object sender, RoutedEventArgs e)
        {
            if (this.chkSort.IsChecked == true)
            {
                DoSort();
            }
            else
            {
                ClearSort();
            }
        }

        /// <summary>
        /// Refuses while workers run and checks the keyword like SearchParamsCheck but without the
        /// page boxes, then replaces all current results with the database matches.
        /// </summary>
        private void LocalSearch_Click(object sender, RoutedEventArgs e)
        {
            if (IsEngineRunning())
            {
                return;
            }

            //搜索关键字检查
            var keyword = this.tbKeyword.Text.Trim();
            if (keyword == "")
            {
                LocalMsgBox("搜索关键字不能为空!");
                this.tbKeyword.SelectAll();
                this.tbKeyword.Focus();
                return;
            }
            if (keyword.Length < 2)
            {
                LocalMsgBox("搜索关键字至少为两个字!");
                this.tbKeyword.SelectAll();
                this.tbKeyword.Focus();
                return;
            }

            //重置结果数据并搜索
            //把滚动条滚到顶部，为了避免万一滚动条不会置顶
            if (m_resultList.Count > 0)
            {
                this.dgResults.ScrollIntoView(m_resultList[0]);
                //为了处理滚动条正在滚动中，列表可能会出现错误的效果，通过先刷新，再应用过滤器的方案来处理。
                DoEvents();
            }

            // Both collections are emptied before the database results are loaded, so no earlier
            // rows or keys remain.
            this.m_resultDict.Clear();
            this.m_resultList.Clear();
            var searchResult = this.m_localDBMgr.SearchFromDB(keyword);
            foreach (var item in searchResult)
            {
                // Database rows are added directly rather than through AddResultList, so they are
                // not passed back to the database manager; the dictionary still gets their
                // lowercased link so later engine results are deduplicated against them.
                m_resultList.Add(item);
                m_resultDict.Add(item.ResultContent.ToLower(), item.ResultContent.ToLower());
            }
        }
    }
}
