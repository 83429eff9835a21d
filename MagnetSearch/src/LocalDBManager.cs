/*
 * Keeps search results in a local SQLite file and feeds inserts through a background thread. Init
 * opens or creates storage.db in the application directory, rebuilds the tables when the stored
 * version differs from DB_VERSION, and starts WorkProc with the calling thread's Dispatcher.
 * AddToTask queues clones under a lock on m_task and wakes the worker. The worker writes queued
 * items in batches and reports the new row count through OnReportDBCount on that Dispatcher.
 * SearchFromDB reads rows back by name substring, and Stop ends the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseUtility;
using System.IO;
using System.Windows.Threading;
using System.Data;
using System.Threading;

namespace MagnetSearch
{
    public class LocalDBManager
    {
        private const string DB_VERSION = "1.3";

        IDBOperate m_dbOperate;
        /// <summary>
        /// Wakes WorkProc early: AddToTask and Stop set it, and WorkProc resets it before each
        /// timed wait.
        /// </summary>
        ManualResetEvent m_waitEvent;
        Thread m_workThread;
        bool m_isRunning;
        /// <summary>
        /// Pending items shared by AddToTask and WorkProc. It is also the lock object, and because
        /// it is created in Init, AddToTask needs Init to have run first.
        /// </summary>
        List<ResultItemViewModel> m_task;

        /// <summary>
        /// Start of the three-second flush window. It is updated only after a successful save and
        /// begins at construction time.
        /// </summary>
        DateTime m_lastInsertTime = DateTime.Now;

        public LocalDBManager()
        {
            m_dbOperate = new DBSqlLiteOperate();
        }

        /// <summary>
        /// 报告当前数据库存储的记录数
        /// </summary>
        public event Action<long> OnReportDBCount;

        /// <summary>
        /// Does nothing if Init failed or never ran. Join waits for any save in progress to finish
        /// before the event is closed.
        /// </summary>
        public void Stop()
        {
            if (!m_isRunning)
            {
                return;
            }
            m_isRunning = false;
            m_waitEvent.Set();  //使工作线程能够立即退出
            m_workThread.Join();
            m_waitEvent.Close();
            
        }

        public void AddToTask(IEnumerable<ResultItemViewModel> toAddList)
        {
            Monitor.Enter(m_task);       //返回的结果可能是其他线程访问，用互斥锁保护
            foreach (var item in toAddList)
            {
                m_task.Add(item.Clone());
            }
            Monitor.Exit(m_task);

            m_waitEvent.Set();  //使工作线程立即醒来进行工作
        }

        public void Init()
        {
            m_waitEvent = new ManualResetEvent(false);    //非跳跃式（Nonterminating）、初始状态设置为 false
            try
            {
                m_task = new List<ResultItemViewModel>();

                //创建数据库
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                string dbName = "storage.db";
                string fileName = Path.Combine(dir, dbName);
                m_dbOperate.InitialDBConnection(fileName);
                if (!File.Exists(fileName)) //数据库文件不存在
                {
                    //创建数据库文件与相关的表
                    m_dbOperate.CreateDatabase();
                    m_dbOperate.Open();
                    CreateTables();
                }
                else            //对比数据库版本，版本不同则重建表
                {
                    m_dbOperate.Open();
                    string dbVersion = GetDBVersion();
                    
                    // Any mismatch, for example a stored 1.2 against 1.3, drops and recreates both
                    // tables, discarding all stored results.
                    if (string.Compare(dbVersion, DB_VERSION) != 0)
                    {
                        DropTables();
                        CreateTables();
                    }
                }
            }
            catch (Exception)
            {
                // Any failure during setup leaves m_isRunning false and starts no worker; the
                // exception is not reported.
                m_isRunning = false;
                return;
            }

            //启动工作线程
            m_isRunning = true;
            m_workThread = new Thread(WorkProc);
            m_workThread.IsBackground = true;
            // The Dispatcher of the thread calling Init is passed in, so OnReportDBCount handlers
            // run on that thread; calling Init from the UI thread makes the reports arrive there.
            m_workThread.Start(Dispatcher.CurrentDispatcher);
        }

        private void WorkProc(object param)
        {
            Dispatcher visualThread = param as Dispatcher;      //用于事件中 Invoke 使 UI 线程更新

            while (m_isRunning)
            {
                Monitor.Enter(m_task);       //尝试加锁，防止读写冲突
                //数量大于200 或 最近没有添加新项目超过3秒钟，那么就插入数据
                if (m_task.Count >= 200 || (m_task.Count > 0 && (DateTime.Now - m_lastInsertTime) > TimeSpan.FromSeconds(3)))
                {
                    // Example: 150 items with the last save 4 seconds ago are flushed now; 150
                    // items after 1 second wait; 200 items are flushed at once. The queue is
                    // copied and cleared, and the lock released, before writing, so AddToTask is
                    // not blocked during the insert.
                    List<ResultItemViewModel> tmpList = new List<ResultItemViewModel>(m_task);
                    m_task.Clear();
                    Monitor.Exit(m_task);

                    //插入数据库
                    try
                    {
                        // If saving throws, the exception is swallowed. The batch has already left
                        // the queue, so it is not retried, and m_lastInsertTime stays unchanged.
                        SaveResult(tmpList);

                        //通知 UI 数据库中的记录总数
                        if (OnReportDBCount != null)
                        {
                            long count = GetResourceCount();
                            visualThread.BeginInvoke(OnReportDBCount, count);
                        }
                        m_lastInsertTime = DateTime.Now;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // The event is reset while the lock is still held. The wait is then capped at
                    // 2 seconds, so the 3-second rule is rechecked even when nothing new is added.
                    m_waitEvent.Reset();

                    Monitor.Exit(m_task);
                    m_waitEvent.WaitOne(2000);    
                }
            }
        }

        private void DropTables()
        {
            string sql_TableVer = "DROP TABLE [TC_Version]";
            string sql_TableRes = "DROP TABLE [TS_Resource]";

            List<string> sqls = new List<string>();
            sqls.Add(sql_TableVer);
            sqls.Add(sql_TableRes);
            m_dbOperate.ExecuteSqlTran(sqls);
        }

        /// <summary>
        /// Builds both tables and the version row in one ExecuteSqlTran call. Because of the UNIQUE
        /// constraint on F_MagnetVal combined with insert or ignore, a later result with the same
        /// magnet value is skipped without error.
        /// </summary>
        private void CreateTables()
        {
            string sql_TableVer = @"CREATE TABLE [TC_Version]
                          (
                            [F_DBVersion] nvarchar(20)
                          )";

            string sql_TableRes = @"CREATE TABLE [TS_Resource]
                          (
                            [F_RecordID] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
                            [F_Name] nvarchar(1000),
                            [F_DateDes] nvarchar(50),
                            [F_Ext] nvarchar(20),
                            [F_FileCount] nvarchar(20),
                            [F_MagnetVal] nvarchar(100),
                            [F_SizeDes] nvarchar(30),
                            [F_Size] INTEGER,
                            UNIQUE(F_MagnetVal)
                          )";

            string sql_Version = string.Format("INSERT INTO TC_Version (F_DBVersion) VALUES('{0}')", DB_VERSION);

            List<string> sqls = new List<string>();
            sqls.Add(sql_TableVer);
            sqls.Add(sql_TableRes);
            sqls.Add(sql_Version);
            m_dbOperate.ExecuteSqlTran(sqls);           //在事务中进行
        }

        /// <summary>
        /// Trims and strips the keyword, then matches it anywhere in F_Name. A keyword that strips
        /// to empty becomes '%%' and matches every row whose name is not NULL. Rows map back to new
        /// view models, each with a fresh GUID. Any exception returns the rows collected so far,
        /// possibly none.
        /// </summary>
        public List<ResultItemViewModel> SearchFromDB(string keyword)
        {
            keyword = keyword.Trim();
            keyword = sqliteEscape(keyword);           //逃逸不良字符
            List<ResultItemViewModel> retList = new List<ResultItemViewModel>();
            try
            {
                string sqlStr = string.Format("select * from TS_Resource where f_name like '%{0}%'", keyword);
                DataTable dt = m_dbOperate.ReturnDataTable(sqlStr);
                ResultItemViewModel newItem;
                foreach (DataRow row in dt.Rows)
                {
                    newItem = new ResultItemViewModel();
                    newItem.ResultContent = DBDataConvert.GetRowField2String(row, "F_MagnetVal");
                    newItem.ResultDate = DBDataConvert.GetRowField2String(row, "F_DateDes");
                    newItem.ResultFileCnt = DBDataConvert.GetRowField2String(row, "F_FileCount");
                    newItem.ResultFormat = DBDataConvert.GetRowField2String(row, "F_Ext");
                    newItem.ResultName = DBDataConvert.GetRowField2String(row, "F_Name");
                    newItem.ResultSizeDes = DBDataConvert.GetRowField2String(row, "F_SizeDes");
                    newItem.ResultSize = DBDataConvert.GetRowField2Int64(row, "F_Size");
                    retList.Add(newItem);
                }
            }
            catch (Exception)
            {
            }
            return retList;
        }

        public long GetResourceCount()
        {
            object ret = m_dbOperate.ExecuteSingleValue("select count(F_RecordID) from TS_Resource");
            return Convert.ToInt64(ret);
        }

        /// <summary>
        /// Removes the listed characters rather than escaping them, so 'a_b (1)' becomes 'ab 1'. A
        /// null argument throws NullReferenceException.
        /// </summary>
        public static string sqliteEscape(string keyWord)
        {
            //过滤 sqlite 关键字
            keyWord = keyWord.Replace("/", "");
            keyWord = keyWord.Replace("'", "");
            keyWord = keyWord.Replace("[", "");
            keyWord = keyWord.Replace("]", "");
            keyWord = keyWord.Replace("%", "");
            keyWord = keyWord.Replace("&", "");
            keyWord = keyWord.Replace("_", "");
            keyWord = keyWord.Replace("(", "");
            keyWord = keyWord.Replace(")", "");
            keyWord = keyWord.Replace("\"", "");
            return keyWord;
        }

        /// <summary>
        /// Doubles single quotes, so it's becomes it''s, which keeps the text intact inside a
        /// quoted SQL literal; null stays null.
        /// </summary>
        private static string sqliteQuote(string value)
        {
            //单引号转义为两个单引号
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Name, date and format are stripped with sqliteEscape, while file count, magnet value and
        /// size text have their quotes doubled; string.Format renders a null from sqliteQuote as an
        /// empty literal. A size of 0 or less is written as NULL, while 1024 stays 1024.
        /// </summary>
        private string CreateInsertSql(ResultItemViewModel resultItem)
        {
            string sql = string.Format(@"insert or ignore into TS_Resource (F_Name, F_DateDes, F_Ext, F_FileCount, F_MagnetVal, F_SizeDes, F_Size)
                                     VALUES('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', {6})", sqliteEscape(resultItem.ResultName), sqliteEscape(resultItem.ResultDate), sqliteEscape(resultItem.ResultFormat), sqliteQuote(resultItem.ResultFileCnt), sqliteQuote(resultItem.ResultContent), sqliteQuote(resultItem.ResultSizeDes), resultItem.ResultSize <= 0 ? "NULL" : resultItem.ResultSize.ToString());
            return sql;
        }

        /// <summary>
        /// Builds one insert per item and runs them all through a single ExecuteSqlTran call; an
        /// empty or null list does nothing.
        /// </summary>
        private void SaveResult(IEnumerable<ResultItemViewModel> resultList)
        {
            if (resultList == null || resultList.Count() == 0)
            {
                return;
            }

            List<string> sqlList = new List<string>();  //用于使用事务批量插入数据
            foreach (ResultItemViewModel resultItem in resultList)
            {
                sqlList.Add(CreateInsertSql(resultItem));
            }
            m_dbOperate.ExecuteSqlTran(sqlList);                //在事务中进行
        }

        private string GetDBVersion()
        {
            object ret = m_dbOperate.ExecuteSingleValue("select F_DBVersion from TC_Version");
            return (string)ret;
        }
    }
}
