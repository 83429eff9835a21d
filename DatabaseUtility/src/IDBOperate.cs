/*
 * Defines the database operations callers program against. These cover building and opening a
 * connection, and running SQL text for a row count, scalar, new id, DataSet, DataTable or reader.
 * They also cover transactional batches, creating the database and copying the accessor.
 */
using System.Collections.Generic;
using System.Data;

namespace DatabaseUtility
{
    public interface IDBOperate
    {
        void InitialDBConnection(string strDBFilePath);

        void Open();

        void Close();

        int ExecuteNonQuery(string strSQL);

        int ExecuteNonQueryReturnNewID(string sqlstr);

        object ExecuteSingleValue(string sqlstr);

        DataSet ReturnDataSet(string sqlstr);
        DataTable ReturnDataTable(string sqlstr);

        IDataReader ReturnDataReader(string strSQL);

        bool ExecuteSqlTran(IList<string> SQLStringList);
        int ExecuteSqlTranWithOneNewID(IList<SqlStringItem> SQLStringList);

        string ConnectString { get; }

        void CreateDatabase();
        IDBOperate Clone();
    }
}
