/*
 * Tests for the InitData form and for CDataAccess transactions, each on a new database file in the
 * temp folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DataAccess;
using DBInitLib;
using Xunit;

namespace Tests
{
    public class InitDataTests
    {
        static string NewDb()
        {
            return "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        }

        [Fact]
        public void ButtonRunsEveryBlockAndCloses()
        {
            string db = NewDb();
            // Each block opens with --BeginSQL and closes with --BeginSQL EndSQL. Both blocks must
            // run for the inserted row to be found afterwards.
            string script = "--BeginSQL\nCREATE TABLE 员工 (工号 INTEGER, 姓名 TEXT);\n--BeginSQL EndSQL\n"
                + "--BeginSQL\nINSERT INTO 员工 VALUES (1, '张三');\n--BeginSQL EndSQL\n";
            using (InitData form = new InitData(db, script))
            {
                form.Show();
                ((Button)form.Controls["btnInit"]).PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            // A separate CDataAccess on the same file confirms that the insert was committed.
            Assert.True(new CDataAccess(DataBaseType.SqlServer, db).hasRow("SELECT COUNT(*) FROM 员工 WHERE 姓名='张三'"));
        }

        [Fact]
        public void ParseSqlTextKeepsClosedBlocksOnly()
        {
            using (InitData form = new InitData("x", "x"))
            {
                // From this input the test expects a single block, "a\r\nb\r\n". The text after
                // the last opener, which has no closer, is dropped.
                Assert.Equal(new[] { "a\r\nb\r\n" }, form.ParseSqlText("a--BeginSQL b--BeginSQLEndSQL--BeginSQL c"));
            }
        }

        [Fact]
        public void FailingBlockRollsBackAll()
        {
            string db = NewDb();
            CDataAccess data = new CDataAccess(DataBaseType.SqlServer, db);
            string errInfo = string.Empty;
            // The second statement fails, so the CREATE TABLE is rolled back too. Table t is then
            // missing, so the SELECT returns -1 and sets an error.
            data.executeSQLS(new[] { "CREATE TABLE t (a INTEGER)", "INSERT INTO nosuch VALUES (1)" }, null, ref errInfo);
            Assert.Contains("nosuch", errInfo);
            errInfo = string.Empty;
            Assert.Equal(-1, data.executeSQL("SELECT * FROM t", null, ref errInfo));
            Assert.NotEqual(string.Empty, errInfo);
        }

        [Fact]
        public void EmptyArgumentsThrow()
        {
            // An empty connection text makes the constructor throw an ArgumentException with the
            // message 参数错误!.
            Assert.Equal("参数错误!", Assert.Throws<ArgumentException>(() => new InitData("", "x")).Message);
        }
    }
}
