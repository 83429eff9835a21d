/*
 * Exercises the SQLite wrapper against a real database file and checks the row-to-value and
 * literal helpers. Each test in the first class gets a new temp folder holding a created and
 * opened database, and Dispose tears it down. The second class works on in-memory DataTable rows
 * and on literal strings meant for SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DatabaseUtility;
using Xunit;

namespace MagnetSearch.Tests
{
    public class DBSqlLiteOperateTests : IDisposable
    {
        readonly string m_dir;
        readonly DBSqlLiteOperate m_db;

        public DBSqlLiteOperateTests()
        {
            // A random folder name keeps repeated or parallel runs from sharing one database file.
            m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(m_dir);
            m_db = new DBSqlLiteOperate();
            // The order matters: the path is set first, CreateDatabase makes the file, and Open
            // must run before any statement.
            m_db.InitialDBConnection(Path.Combine(m_dir, "storage.db"));
            m_db.CreateDatabase();
            m_db.Open();
        }

        public void Dispose()
        {
            m_db.Dispose();
            // The connection is disposed before the folder that holds its file is deleted
            // recursively.
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void Store_CreatesTableInsertsAndReadsBack()
        {
            // Both inserts are read back, so the empty string in the batch must not break the
            // transaction. 1610612736 is 1.5 × 1024³, the byte count the engine tests give for
            // "1.5 GB".
            m_db.ExecuteSqlTran(new List<string>
            {
                "CREATE TABLE [TS_Resource] ([F_RecordID] integer NOT NULL PRIMARY KEY AUTOINCREMENT, [F_Name] nvarchar(100), [F_Size] INTEGER)",
                "",
                "insert into TS_Resource (F_Name, F_Size) VALUES('Movie', 1610612736)",
                "insert into TS_Resource (F_Name, F_Size) VALUES('Other', NULL)",
            });

            DataTable dt = m_db.ReturnDataTable("select * from TS_Resource order by F_RecordID");

            Assert.True(File.Exists(Path.Combine(m_dir, "storage.db")));
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("Movie", DBDataConvert.GetRowField2String(dt.Rows[0], "F_Name"));
            Assert.Equal(1610612736L, DBDataConvert.GetRowField2Int64(dt.Rows[0], "F_Size"));
            Assert.Equal(2L, Convert.ToInt64(m_db.ExecuteSingleValue("select count(F_RecordID) from TS_Resource")));
        }

        [Fact]
        public void CreateDatabase_RefusesExistingFile()
        {
            // The constructor has already created storage.db, so a second create on the same path
            // must throw exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => m_db.CreateDatabase());
        }

        [Fact]
        public void ExecuteSqlTran_UndoesEveryStatementWhenOneFails()
        {
            m_db.ExecuteNonQuery("CREATE TABLE T (F_Val INTEGER UNIQUE)");

            // The third insert breaks the UNIQUE rule. A count of 0 afterwards shows that the
            // first two inserts were rolled back with it.
            Assert.ThrowsAny<Exception>(() => m_db.ExecuteSqlTran(new List<string>
            {
                "insert into T VALUES(1)",
                "insert into T VALUES(2)",
                "insert into T VALUES(1)",
            }));

            Assert.Equal(0L, Convert.ToInt64(m_db.ExecuteSingleValue("select count(*) from T")));
        }

        [Fact]
        public void NewID_IsReturnedAndPutInPlaceOfTheSymbol()
        {
            m_db.ExecuteNonQuery("CREATE TABLE P (F_ID integer PRIMARY KEY AUTOINCREMENT, F_Name nvarchar(20))");
            m_db.ExecuteNonQuery("CREATE TABLE C (F_ParentID integer)");

            // In a fresh AUTOINCREMENT table, the first row gets ID 1.
            Assert.Equal(1, m_db.ExecuteNonQueryReturnNewID("insert into P (F_Name) VALUES('first')"));

            // Only the item flagged true supplies the new ID. The symbol in the following
            // statement is replaced by that ID, so C receives 2, the second row of P.
            int id = m_db.ExecuteSqlTranWithOneNewID(new List<SqlStringItem>
            {
                new SqlStringItem("insert into P (F_Name) VALUES('second')", true),
                new SqlStringItem("insert into C (F_ParentID) VALUES(" + DBOperateBase.IdentityIDSymbol + ")", false),
            });

            Assert.Equal(2, id);
            Assert.Equal(2L, Convert.ToInt64(m_db.ExecuteSingleValue("select F_ParentID from C")));
        }

        [Fact]
        public void ReaderAndClone_ReachTheSameFile()
        {
            m_db.ExecuteNonQuery("CREATE TABLE T (F_Name nvarchar(20))");
            m_db.ExecuteNonQuery("insert into T VALUES('Movie')");

            // The reader is disposed before the clone opens. The clone has to be opened and closed
            // on its own.
            using (IDataReader reader = m_db.ReturnDataReader("select F_Name from T"))
            {
                Assert.True(reader.Read());
                Assert.Equal("Movie", DBDataConvert.GetFieldValue2String(reader, "F_Name"));
            }

            IDBOperate clone = m_db.Clone();
            clone.Open();
            Assert.Equal("Movie", clone.ExecuteSingleValue("select F_Name from T"));
            clone.Close();
        }
    }

    public class DBDataConvertTests
    {
        [Fact]
        public void DBNull_GivesEmptyNullOrZeroByMethod()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("F_Val", typeof(object));
            DataRow row = dt.Rows.Add(DBNull.Value);

            // For DBNull, the plain getters give "" and 0, and the Null getters give null. An
            // empty string goes back to the database as DBNull.
            Assert.Equal("", DBDataConvert.GetRowField2String(row, "F_Val"));
            Assert.Null(DBDataConvert.GetRowField2StringNull(row, 0));
            Assert.Equal(0, DBDataConvert.GetRowField2Int(row, "F_Val"));
            Assert.Null(DBDataConvert.GetRowField2IntNull(row, "F_Val"));
            Assert.Null(DBDataConvert.DBValueToIntNull(DBNull.Value));
            Assert.Equal(DBNull.Value, DBDataConvert.ConvertToDBValue(""));
        }

        [Fact]
        public void Literals_AreQuotedOrNull()
        {
            // StringToDBDateTime quotes any text, not only dates, and doubles single quotes. Empty
            // text, or null for the decimal variant, becomes the bare word NULL. Ints are written
            // without quotes.
            Assert.Equal("'2016-01-02'", DBDataConvert.StringToDBDateTime("2016-01-02"));
            Assert.Equal("'O''Brien'", DBDataConvert.StringToDBDateTime("O'Brien"));
            Assert.Equal("NULL", DBDataConvert.StringToDBDateTime(""));
            Assert.Equal("'1.5'", DBDataConvert.StringToDBDecimal("1.5"));
            Assert.Equal("'1''5'", DBDataConvert.StringToDBDecimal("1'5"));
            Assert.Equal("NULL", DBDataConvert.StringToDBDecimal(null));
            Assert.Equal("42", DBDataConvert.IntNullToDBValue(42));
            Assert.Equal("NULL", DBDataConvert.IntNullToDBValue(null));
        }
    }
}
