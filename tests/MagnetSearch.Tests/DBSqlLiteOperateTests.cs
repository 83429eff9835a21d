using System.IO;
using DatabaseUtility;
using Xunit;

namespace MagnetSearch.Tests
{
    public class DBSqlLiteOperateTests
    {
        [Fact]
        public void Probe()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db");
            var db = new DBSqlLiteOperate();
            db.InitialDBConnection(path);
            db.CreateDatabase();
            db.Open();
            Assert.Equal(0L, db.ExecuteSingleValue("select count(*) from sqlite_master"));
        }
    }
}
