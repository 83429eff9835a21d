/*
 * Runs SQL text against a SQLite database file through one connection held per instance.
 * InitialDBConnection must come first, because it builds the connection that every other method
 * uses. Each execute method calls Open itself, and the connection stays open until Close or
 * Dispose. A single command object is shared: each call disposes the previous one before creating
 * its own. Two batch methods run a list of statements in one transaction and commit only if every
 * statement succeeds; one of them also feeds the newest inserted row id into later statements
 * through a placeholder.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using System.IO;

namespace DatabaseUtility
{
    public class DBSqlLiteOperate : DBOperateBase,IDBOperate ,IDisposable
    {
        /// <summary>
        /// Set only by InitialDBConnection and Clone; CreateDatabase and Clone reuse it.
        /// </summary>
        private string m_dbFilePath = "";

        private SQLiteCommand m_command;
        private SQLiteConnection m_DBConnection;

        public DBSqlLiteOperate()
            : base()
        {
        }

        #region 连接数据库

        public void InitialDBConnection(string strDBFilePath)
        {
            try
            {
                m_dbFilePath = strDBFilePath;
                // Path is wrapped in single quotes within the connection string, and foreign key
                // enforcement is switched on for every connection; no password is set, since the
                // provider refuses one on a build without encryption.
                string connectString = String.Format("Data Source='{0}';foreign_keys = true;Encrypt = FALSE;",strDBFilePath);
               
                // Constructing the connection neither opens it nor creates the file; Open does the
                // opening on first use.
                m_DBConnection = new SQLiteConnection(connectString);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        public void Open()
        {
            try
            {
                // The state check lets every execute method call Open unconditionally. Before
                // InitialDBConnection, m_DBConnection is null and this line throws
                // NullReferenceException.
                if (m_DBConnection.State != ConnectionState.Open)
                {
                    m_DBConnection.Open();
                }
            }
            catch (System.Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        public void Close()
        {
            try
            {

                if (m_DBConnection.State != ConnectionState.Closed)
                {
                    m_DBConnection.Close();
                }
                
                // Disposing the shared command here pairs with the dispose-before-replace in each
                // execute method, so at most one command is alive per instance.
                if (null != m_command)
                {
                    m_command.Dispose();
                    m_command = null;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region
        /// <summary>
        /// 执行SQL，INSERT UPDATE DELETE
        /// </summary>
        public int ExecuteNonQuery(string sqlstr)
        {
            int iret;

            try
            {
                Open();
                // The previous command is disposed before it is replaced; Close disposes the last.
                if (null != m_command) m_command.Dispose();
                m_command = new SQLiteCommand(sqlstr, m_DBConnection);

               

                iret = m_command.ExecuteNonQuery();

                //避免内存溢出，清除参数
                m_command.Parameters.Clear();


            }
            catch (Exception ex)
            {
                throw ex;
            }

            return iret;
        }

        public object ExecuteSingleValue(string sqlstr)
        {
            object rtn;

            try
            {
                Open();

                if (null != m_command) m_command.Dispose();
                m_command = new SQLiteCommand(sqlstr, m_DBConnection);

                // ExecuteScalar yields the first column of the first row, or null when the query
                // returns no rows.
                rtn = m_command.ExecuteScalar();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            return rtn;
        }


        /// <summary>
        /// 关于返回值：引用执行结果ID
        /// </summary>
        public int ExecuteNonQueryReturnNewID(string sqlstr)
        {
            int rtn;

            try
            {
                Open();
                if (null != m_command) m_command.Dispose();
                m_command = new SQLiteCommand(sqlstr, m_DBConnection);

                m_command.ExecuteNonQuery();

                //避免内存溢出，清除参数
                m_command.Parameters.Clear();
                rtn = 0;
                //获取执行后新插入ID  

                m_command.CommandText = "select last_insert_rowid()";

                // last_insert_rowid reports the rowid of the latest successful INSERT on this
                // connection. If sqlstr inserted nothing, it returns an earlier insert's id, or 0
                // if there was none. A rowid above the int range makes Convert.ToInt32 throw.
                object o = m_command.ExecuteScalar();

                if (null != o && DBNull.Value != o)
                    rtn = Convert.ToInt32(o);


            }
            catch (Exception ex)
            {
                throw ex;
            }

            return rtn;
        }
        #endregion

        /// <summary>
        /// 返回DataSet对象
        /// </summary>
        public DataSet ReturnDataSet(string sqlstr)
        {
            DataSet ds = new DataSet();
            try
            {
                Open();

                using (SQLiteDataAdapter odda = new SQLiteDataAdapter(sqlstr, m_DBConnection))
                {
                    // Results land in a table named "Obj" inside a fresh DataSet; the adapter is
                    // disposed, but the connection stays open.
                    odda.Fill(ds, "Obj");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ds;
        }

        /// <summary>
        /// 返回DataTable对象
        /// </summary>
        public DataTable ReturnDataTable(string sqlstr)
        {
            try
            {
                // Only the first result table is returned; if the statement produced none, Tables
                // is empty and this index throws.
                return ReturnDataSet(sqlstr).Tables[0];
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 返回DataReader
        /// </summary>
        public IDataReader ReturnDataReader(string sqlstr)
        {
            try
            {
                Open();

                if (null != m_command) m_command.Dispose();
                m_command = new SQLiteCommand(sqlstr, m_DBConnection);

                SQLiteDataReader odar = m_command.ExecuteReader();

                //避免内存溢出，清除参数
                m_command.Parameters.Clear();

                // The caller owns the returned reader, and the connection stays open. The command
                // the reader came from is disposed by the next execute call on this instance or by
                // Close.
                return odar;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 执行多条SQL语句，实现数据库事务
        /// </summary>
        public bool ExecuteSqlTran(IList<string> SQLStringList)
        {
            bool rtn = false;
            //这里使用同一个连接对象，如果在外层再次调用了Open方法的话，请去掉
            Open();
            if (null != m_command) m_command.Dispose();
            m_command = new SQLiteCommand();
            m_command.Connection = m_DBConnection;

            //在这里图省事，就直接设置Command的Connection了，因为直接取的theConnection,已经打开的连接对象

            SQLiteTransaction sqlTransaction = m_DBConnection.BeginTransaction();

            //sqlTransaction:事务。SQLTransaction。指定事务对象。也就是事务的环境

            m_command.Transaction = sqlTransaction;

            try
            {
                for (int i = 0; i < SQLStringList.Count; i++)
                {
                    string strsql = SQLStringList[i];
                    // Entries whose trimmed text is 0 or 1 characters long, such as "" or ";", are
                    // skipped. A null entry throws inside the try and rolls the whole batch back.
                    if (strsql.Trim().Length > 1)
                    {
                        m_command.CommandText = strsql;
                        m_command.ExecuteNonQuery();
                    }
                }

                //没有抛出异常，就提交事务
                sqlTransaction.Commit();
                
                rtn = true;
            }
            catch (Exception ex)
            {
                sqlTransaction.Rollback();
                //抛出异常
                throw ex;
            }
            return rtn;
        }

        /// <summary>
        /// 执行多条SQL语句的事务，返回自动增长ID
        /// </summary>
        /// <param name="SQLStringList">执行语句列表</param>
        public int ExecuteSqlTranWithOneNewID(IList<SqlStringItem> SQLStringList)
        {
            Open();

            if (null != m_command) m_command.Dispose();
            m_command = new SQLiteCommand();
            m_command.Connection = m_DBConnection;

            SQLiteTransaction sqlTransaction = m_DBConnection.BeginTransaction();

            m_command.Transaction = sqlTransaction;
            int rtn = 0;
            // hasNewID stays false until some HasNewID item actually yields an id; until then, ★
            // in statements is left as is.
            bool hasNewID = false;
            try
            {
                for (int i = 0; i < SQLStringList.Count; i++)
                {
                    SqlStringItem it = SQLStringList[i];
                    string strsql = it.SqlString;

                    if (strsql.Trim().Length > 1)
                    {
                        if (hasNewID)
                        {
                            // Example: item 1 is INSERT INTO A with HasNewID set and gets rowid
                            // 12, so item 2, INSERT INTO B (a_id) VALUES (★), runs as VALUES (12).
                            // A later HasNewID item overwrites rtn, so later placeholders and the
                            // return value use the newest id.
                            strsql = strsql.Replace(IdentityIDSymbol,rtn.ToString());
                        }
                        m_command.CommandText = strsql;
                        m_command.ExecuteNonQuery();
                    }

                    //获取返回值
                    if (it.HasNewID)
                    {
                        //避免内存溢出，清除参数
                        m_command.Parameters.Clear();

                        //获取执行后新插入ID  
                        m_command.CommandText = "select last_insert_rowid()";
                        // The id is read even when the item's own statement was skipped as too
                        // short; it is then the rowid of whatever insert last ran on this
                        // connection.
                        object o = m_command.ExecuteScalar();

                        if (null != o && DBNull.Value != o)
                        {
                            rtn = Convert.ToInt32(o);
                            hasNewID = true;
                        }
                    }

                }
                sqlTransaction.Commit();
            }
            catch (Exception ex)
            {
                sqlTransaction.Rollback();
                rtn = 0;

                throw ex;
            }
            // A batch with no HasNewID item, or whose id query returned NULL, returns 0.
            return rtn;
        }

        public void CreateDatabase()
        {
            // Relies on the path given to InitialDBConnection; an existing file is never
            // overwritten, and the call throws instead.
            if (File.Exists(m_dbFilePath))
            {
                throw new Exception("The database file is already exist.");
            }

            SQLiteConnection.CreateFile(m_dbFilePath);
        }




        public IDBOperate Clone()
        {
            // The copy builds its own unopened connection from the same path and shares no command
            // or connection with this instance.
            DBSqlLiteOperate rtn = new DBSqlLiteOperate();

            rtn.m_dbFilePath = m_dbFilePath;
            rtn.InitialDBConnection(rtn.m_dbFilePath);

            return rtn;
        }


        #region IDisposable 成员

        public void Dispose()
        {
            // Dispose only closes, so a later execute call reopens the same connection through
            // Open.
            Close();
        }

        #endregion
    }
}
