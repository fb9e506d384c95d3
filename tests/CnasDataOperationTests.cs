/*
 * Two xUnit tests read connection settings from LocalCnasDB.xml and need a reachable server with a
 * macaddress table. The first inserts a uniquely keyed row and reads it back to check the quote
 * and backslash escaping. The second checks that failures come back as false or null. No test
 * deletes the rows it inserts.
 */
using CnasSynchronousCommon;
using CnasSynchrousModel;
using CnasSynchronusClient;
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace CNAS_Authorize.Tests
{
    /// <summary>
    /// 按 MainWindow 的调用方式，对本机 MariaDB 测试 CNAS 数据库操作
    /// </summary>
    public class CnasDataOperationTests
    {
        [Fact]
        public void ImportThenList()
        {
            DataBaseInfo db = FileOperation.GetLocalCnasDB();
            CnasDataOperation op = CnasDataOperationFact.CnasDataOperation();
            Assert.True(op.TestConnect(db));

            // Guid format N gives 32 hex digits without hyphens, so the key is new on every run
            // and the first empty check holds even with earlier test rows still present.
            string code = "TEST-" + Guid.NewGuid().ToString("N");
            // The literal holds one quote and one backslash. Escaping turns them into '' and \\
            // inside the SQL, and MySQL reads these back as the original text.
            string factory = "苏州'检测\\中心";
            // 与 ConfirmImport_Click 的 EscapeSql 相同的转义
            string sqlFactory = factory.Replace("\\", "\\\\").Replace("'", "''");
            string select = "select * from macaddress where MAC_ADDRESS='" + code + "'";
            Assert.Empty(op.GetTableData(db, select).Rows);

            Assert.True(op.InsertTableData(db, "insert into macaddress(MAC_ADDRESS,PLANTCODE,CREATETIME,FACILITY_STYLE) VALUES('" + code + "','" + sqlFactory + "',now(),'999')"));
            Assert.Single(op.GetTableData(db, select).Rows);

            // Reads the whole table and picks the row by key. Single throws on zero or several
            // matches, which cross-checks the filtered query.
            DataRow row = op.GetTableData(db, "select * from macaddress").Rows.Cast<DataRow>()
                .Single(r => r["MAC_ADDRESS"].ToString() == code);
            Assert.Equal(factory, row["PLANTCODE"].ToString());
            // CREATETIME is filled by now() on the server. A DBNull value would give an empty
            // string here.
            Assert.NotEqual("", row["CREATETIME"].ToString());
        }

        [Fact]
        public void FailuresAreReportedNotThrown()
        {
            DataBaseInfo db = FileOperation.GetLocalCnasDB();
            CnasDataOperation op = CnasDataOperationFact.CnasDataOperation();
            // Same credentials as the configured database, but port 1 on loopback normally has no
            // listener, so only the connection step fails.
            DataBaseInfo noServer = new DataBaseInfo { ServerName = "127.0.0.1", Port = 1, DataBaseName = db.DataBaseName, UserName = db.UserName, Password = db.Password };

            Assert.False(op.TestConnect(noServer));
            Assert.False(op.TestConnect(null));
            // A missing table makes the query throw inside GetTableData, so the result is null,
            // not an empty table.
            Assert.Null(op.GetTableData(db, "select * from no_such_table"));
            Assert.False(op.InsertTableData(db, "insert into no_such_table values(1)"));
        }
    }
}
