/*
 * Downloads a list of URLs with a pool of worker threads and collects the returned pages.
 * StartdownLoad fills a shared queue and starts the workers; each worker pulls URLs until the
 * queue is empty or a download is cancelled, appending non-null pages to ResultHtmls under a lock.
 * WaitForCompleted joins the workers and reports whether the run was cancelled; StopDownload and
 * Dispose set the shared cancel event so running downloads return early, and a mutex serialises
 * start, stop and dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace MagnetSearch
{
    public class SupperDownloader
    {
        /// <summary>
        /// This is the live list, cleared by the next StartdownLoad; read it after
        /// WaitForCompleted.
        /// </summary>
        public List<string> ResultHtmls
        {
            get
            {
                return m_resultHtml;
            }
        }

        public SupperDownloader()
        {
            m_resultHtml = new List<string>();
            m_taskQueue = new Queue<string>();
            m_threadList = new List<Thread>();
            m_userCancelled = false;
            m_bRunning = false;
            m_cancelEvent = new ManualResetEvent(false);
            m_lockMutex = new Mutex(false);
            m_bDisposed = false;
        }

        public void StartdownLoad(string strUrl, Encoding encoding)
        {
            if (m_bDisposed)
            {
                return;
            }
            List<string> strList = new List<string>();
            strList.Add(strUrl);
            StartdownLoad(1, strList, encoding);
        }

        /// <summary>
        /// Each call resets the queue, results and cancel state, so the previous run should be
        /// finished first. With threadCount 0 no thread starts and the previous thread list is
        /// kept.
        /// </summary>
        public void StartdownLoad(uint threadCount, List<string> urlList, Encoding encoding)
        {
            m_lockMutex.WaitOne();
            if (m_bDisposed) //组织死锁发生
            {
                m_lockMutex.ReleaseMutex();
                return;
            }

            if (threadCount == 0)
            {
                m_lockMutex.ReleaseMutex();
                return;
            }

            m_taskQueue.Clear();
            foreach (string strUrl in urlList)
            {
                m_taskQueue.Enqueue(strUrl);
            }

            m_threadCount = threadCount;
            m_encoding = encoding;

            m_resultHtml.Clear();
            m_cancelEvent.Reset();
            m_threadList.Clear();
            m_userCancelled = false;
            // Must be true before the workers start, or their loop would exit at once.
            m_bRunning = true;

            for (int i = 0; i < m_threadCount; i++)
            {
                Thread workThread = new Thread(DownloadThread);
                m_threadList.Add(workThread);
                workThread.IsBackground = true;
                workThread.Start();
            }
            m_lockMutex.ReleaseMutex();
        }

        public void Dispose()
        {
            m_lockMutex.WaitOne();
            m_bDisposed = true;
            m_userCancelled = true;
            m_bRunning = false;
            m_cancelEvent.Set();
            // Joining while holding the mutex does not block the workers, which never take it; the
            // set event makes their current DownloadString return.
            WaitForCompleted();
            m_lockMutex.ReleaseMutex();
        }

        public void StopDownload()
        {
            m_lockMutex.WaitOne();
            m_userCancelled = true;
            m_bRunning = false;
            m_cancelEvent.Set();
            WaitForCompleted();
            m_lockMutex.ReleaseMutex();
        }

        /// <summary>
        /// 返回false表示结束，返回true表示调用用户终止
        /// </summary>
        /// <returns></returns>
        public bool WaitForCompleted()
        {
            // Join blocks until each worker leaves its loop, which happens when the queue runs dry
            // or a download reports cancellation.
            for (int i = 0; i < m_threadList.Count; i++)
            {
                m_threadList[i].Join();
            }

            m_bRunning = false;
            return m_userCancelled;
        }

        private void DownloadThread()
        {
            // Each worker has its own EasyWebClient, since one instance cannot serve overlapping
            // downloads; all share the cancel event.
            EasyWebClient easyClient = new EasyWebClient(m_cancelEvent, m_encoding);
            while (m_bRunning)
            {
                // Check and dequeue happen under one lock so two workers cannot take the same URL
                // or dequeue from an empty queue.
                Monitor.Enter(m_taskQueue);
                if (m_taskQueue.Count > 0)
                {
                    string strUrl = m_taskQueue.Dequeue();
                    Monitor.Exit(m_taskQueue);

                    try
                    {
                        string strRes = easyClient.DownloadString(strUrl);
                        if (easyClient.Cancelled) //已经请求终止
                        {
                            // A cancelled download ends this worker without recording a result.
                            break;
                        }

                        if (strRes != null)
                        {
                            Monitor.Enter(m_resultHtml);
                            m_resultHtml.Add(strRes);
                            Monitor.Exit(m_resultHtml);
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    Monitor.Exit(m_taskQueue);
                    break;
                }
            }
        }

        uint m_threadCount;
        List<string> m_resultHtml;
        Queue<string> m_taskQueue;
        Encoding m_encoding;
        List<Thread> m_threadList;
        bool m_userCancelled;
        bool m_bRunning;

        ManualResetEvent m_cancelEvent;

        Mutex m_lockMutex;
        bool m_bDisposed;

    }
}
