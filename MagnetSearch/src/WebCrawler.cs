/*
 * Crawls search results for a keyword page by page on a background thread, feeding downloaded HTML
 * to an analysis engine step by step. For each page it downloads the engine's search URL, then
 * calls DoAnalyze repeatedly: Succeed lists URLs to download and feed back as the next step,
 * Finished completes the page, Failed abandons it. Results and errors are raised through the
 * dispatcher captured in Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

using MagnetEngine;

namespace MagnetSearch
{
    public class WebCrawler
    {
        const int MAX_THREAD_CNT = 5;

        public WebCrawler(AnalyzeEngineBase engine, string strKeyword, int startPage, int endPage)
        {
            m_endPage = endPage;
            m_analyzeEngine = engine;
            m_strKeyword = strKeyword;
            m_pageIndex = startPage;
            m_bRunning = false;
            // Limit on consecutive empty search downloads; WorkProc raises it to 8 once a page has
            // finished.
            FailedRetry = 4;
        }

        public int FailedRetry
        {
            get;
            set;
        }

        public int CurrentPage
        {
            get
            {
                return m_pageIndex;
            }
            set
            {
                m_pageIndex = value;
            }
        }

        public string LastErrorMsg
        {
            get;
            private set;
        }

        public event Action<AnalyzeResult> OnRecvAnalyzeResult;

        public event Action<String> OnError;

        /// <summary>
        /// Call this on the thread whose dispatcher should receive the events. A new downloader and
        /// wait event are created on each start.
        /// </summary>
        public bool Start()
        {
            if (m_bRunning)
            {
                LastErrorMsg = "爬虫已经启动";
                return false;
            }
            
            m_waitEvent = new ManualResetEvent(false);
            m_bRunning = true;
            m_supperDownloader = new SupperDownloader();

            m_workThread = new Thread(WorkProc);
            m_workThread.IsBackground = true;
            m_workThread.Start(System.Windows.Threading.Dispatcher.CurrentDispatcher);
            return true;
        }

        /// <summary>
        /// Always one thread, whatever the task count, so second-level URLs are fetched one after
        /// another.
        /// </summary>
        private int GetThreadCount(int taskCount)
        {
            return 1;
        }

        private void ReportResult(AnalyzeResult analyzeRes)
        {
            if (OnRecvAnalyzeResult != null)
            {
                OnRecvAnalyzeResult(analyzeRes);
            }
        }

        /// <summary>
        /// Clearing m_bRunning lets Start run again and makes a later Stop return at once.
        /// </summary>
        private void ReportError(string errorInfo)
        {
            m_bRunning = false;
            if (OnError != null)
            {
                OnError(errorInfo);
            }
        }

        private void WorkProc(object param)
        {
            Dispatcher dispatcher = param as Dispatcher;

            bool bRetry = false;

            int failedSrchCount = 0;
            int failedAnalyzeCount = 0;

            Action<string> errorInvoke = (string err) =>
            {
                ReportError(err);
            };

            while (m_bRunning)
            {
                if (bRetry)
                {
                    FailedRetry = 8;
                }

                #region 获取搜索结果页
                SearchUrl srchUrl = m_analyzeEngine.GetSearchUrl(m_strKeyword, m_pageIndex);
                m_supperDownloader.StartdownLoad(srchUrl.UrlString, srchUrl.UrlEncoding);
                // True only when StopDownload or Dispose cancelled the run; the worker then exits
                // without reporting anything.
                bool bRes = m_supperDownloader.WaitForCompleted();
                if (bRes) //user cancelled
                {
                    return;
                }

                List<string> resultList = m_supperDownloader.ResultHtmls;
                // An empty result means the search page failed. With FailedRetry 4 the count goes
                // 1 to 5, and the fifth consecutive failure reports the error; between attempts
                // there is a 1.5 s pause that Stop can end early.
                if(resultList.Count == 0)
                {
                    failedSrchCount++;
                    if (failedSrchCount > FailedRetry)
                    {
                        dispatcher.BeginInvoke(errorInvoke, "网络故障或一级引擎失效");
                        break;
                    }
                    m_waitEvent.WaitOne(1500);
                    continue;
                }
                failedSrchCount = 0;
                #endregion 

                #region 获取解析结果
                // Steps start at 1 and grow by one per Succeed result; each DoAnalyze call gets
                // the HTML downloaded in the previous step.
                int nextStep = 1;

                bool bOk = false;
                bool bPageFinished = false;
                bool bAnalyzeFailed = false;
                AnalyzeResult analyzeRes = null;

                while (true)
                {
                    #region call AnalyzeEngine

                    AnalyzeTask task = new AnalyzeTask();
                    task.HtmlList = resultList;
                    task.TaskStep = nextStep;
                    analyzeRes = m_analyzeEngine.DoAnalyze(task);
                    // Failures accumulate across pages and reset only on Finished. The fourth one
                    // stops the crawler; earlier ones leave this loop with bPageFinished false, so
                    // the same page is fetched again.
                    if (analyzeRes.ResultType == AnalyzeResultType.Failed)
                    {
                        failedAnalyzeCount++;
                        if (failedAnalyzeCount > 3)
                        {
                            dispatcher.BeginInvoke(errorInvoke, "资源结束或解析引擎失效");
                            return;
                        } 
                        break;
                    }
                    else if (analyzeRes.ResultType == AnalyzeResultType.Succeed)
                    {
                        List<string> taskUrlList = new List<string>();
                        foreach (ResultItem item in analyzeRes.ResultList)
                        {
                            taskUrlList.Add(item.ResultContent);
                        }

                        // Each set of second-level URLs is tried at most twice, and a cancel ends
                        // the attempts at once.
                        int tryCount = 2;
                        do
                        {
                            m_supperDownloader.StartdownLoad((uint)GetThreadCount(taskUrlList.Count), taskUrlList, analyzeRes.UrlEncoding);
                            bRes = m_supperDownloader.WaitForCompleted();
                            if (bRes)
                            {
                                bAnalyzeFailed = true;
                                break;
                            }

                            resultList = m_supperDownloader.ResultHtmls;
                            if (resultList.Count != 0)
                            {
                                break;
                            }
                            tryCount--;
                        } while (tryCount > 0);

                        if (bAnalyzeFailed) //user cancelled
                        {
                            break;
                        }

                        if (resultList.Count == 0)
                        {
                            dispatcher.BeginInvoke(errorInvoke, "网络故障或二级引擎失效");
                            bAnalyzeFailed = true;
                            break;
                        }

                        nextStep += 1;
                        continue;
                    }
                    else if (analyzeRes.ResultType == AnalyzeResultType.Finished)
                    {
                        failedAnalyzeCount = 0;
                        bPageFinished = true;
                        break;
                    }
                    #endregion 
                }
                bOk = true;
                #endregion 

                #region handle result
                if (bAnalyzeFailed)
                {
                    break;
                }

                if (bPageFinished)
                {
                    if (bOk)
                    {
                        // Subscribers get a clone made when the dispatcher runs the action.
                        analyzeRes.PageFinished = m_pageIndex;
                        Action<AnalyzeResult> onRecvResult = (AnalyzeResult ares) =>
                        {
                            ReportResult(ares.Clone());
                        };
                        dispatcher.BeginInvoke(onRecvResult, analyzeRes);

                        m_pageIndex += 1;
                        bRetry = true;

                        // An end page of -1 means no limit. With endPage 3, finishing page 3 moves
                        // the index to 4 and the crawler stops.
                        if (m_endPage != -1)
                        {
                            if (m_pageIndex > m_endPage)
                            {
                                dispatcher.BeginInvoke(errorInvoke,"到达设定的页数，爬虫停止");
                                break;
                            }
                        }
                        // Pauses one second between pages; Stop sets m_waitEvent to end the pause
                        // early.
                        m_waitEvent.WaitOne(1000);
                    }
                    else //engine error
                    {
                        dispatcher.BeginInvoke(errorInvoke, "爬虫失败或已结束");
                        break;
                    }
                }

                #endregion 
            }


        }

        /// <summary>
        /// Setting m_waitEvent wakes a pausing worker, clearing m_bRunning ends its loop, and
        /// Dispose cancels and joins the download threads so the join on the worker can return. The
        /// event is closed only after the worker has finished.
        /// </summary>
        public void Stop()
        {
            if (!m_bRunning)
            {
                return;
            }

            m_waitEvent.Set();

            m_bRunning = false;
            m_supperDownloader.Dispose();
            m_workThread.Join();
            m_waitEvent.Close();
        }

        int m_pageIndex;
        int m_endPage;
        string m_strKeyword;
        Thread m_workThread;
        AnalyzeEngineBase m_analyzeEngine;
        bool m_bRunning;

        ManualResetEvent m_waitEvent;
        SupperDownloader m_supperDownloader;
     
    }
}
