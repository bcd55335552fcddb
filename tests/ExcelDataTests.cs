/*
 * xUnit tests that drive ICase using staff.xlsx and mapping.xml from the working directory, with a
 * new database file for each test instance. The constructor creates the 员工 table through
 * CDataAccess, points ICase at the same connection, and loads the first mapping item. Checked
 * reads and validates the sheet, and Has runs a COUNT(*) query with a given WHERE clause. The
 * tests cover reading the sheet, column checks and value conversion, insert-then-update analysis,
 * the optional 操作 column, and BeginImport.
 */
using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using DataAccess;
using ExcelData;
using Xunit;

namespace Tests
{
    public class ExcelDataTests
    {
        const string Staff = "staff.xlsx";
        readonly CDataAccess db;
        readonly ICase icase;

        public ExcelDataTests()
        {
            // A GUID file name in the temp folder gives each instance its own database, since
            // xUnit creates a new class instance for every test.
            string connect = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            db = new CDataAccess(DataBaseType.DB2, connect);
            string errInfo = string.Empty;
            db.executeSQL("CREATE TABLE 员工 (工号 INTEGER PRIMARY KEY, 姓名 TEXT NOT NULL, 工资 REAL, 入职日期 TEXT, 性别 TEXT)", null, ref errInfo);
            ICase.DBConnectText = connect;
            icase = new ICase();
            using (FileStream stream = File.OpenRead("mapping.xml"))
            {
                icase.mappingItem = ((MappingItems)new XmlSerializer(typeof(MappingItems)).Deserialize(stream)).mappingItems[0];
            }
        }

        DataTable Checked()
        {
            DataTable dt = icase.GetExcelSheet(Staff);
            Assert.True(icase.CheckSourceTable(dt));
            return dt;
        }

        bool Has(string where)
        {
            return db.hasRow("SELECT COUNT(*) FROM 员工 WHERE " + where);
        }

        [Fact]
        public void ReadsConfiguredSheet()
        {
            DataTable dt = icase.GetExcelSheet(Staff);
            Assert.Equal(4, dt.Rows.Count);
            // The test expects four data rows, the key read as a double, the date cell as a
            // DateTime and the empty salary cell as DBNull.
            Assert.Equal(1001.0, dt.Rows[0]["员工编号"]);
            Assert.Equal(new DateTime(2021, 3, 1), dt.Rows[0]["入职日期"]);
            Assert.Equal(DBNull.Value, dt.Rows[1]["月工资"]);
            Assert.Null(icase.GetExcelSheet("nosuch.xlsx"));
            // With an empty configured sheet name, the test expects the 说明 sheet to be read.
            icase.mappingItem.ExcelTableSheetName = "";
            Assert.Equal("说明", icase.GetExcelSheet(Staff).TableName);
        }

        [Fact]
        public void ChecksEveryMappedField()
        {
            DataTable dt = icase.GetExcelSheet(Staff);
            // With 月工资 removed the check still passes, and the later asserts expect the column
            // back and filled with 0.0. Row 4 is flagged 1 because its required name is empty.
            dt.Columns.Remove("月工资");
            Assert.True(icase.CheckSourceTable(dt));
            Assert.Equal(new object[] { 0, 0, 0, 1 }, Array.ConvertAll(dt.Select(), r => r["检查结果"]));
            Assert.Equal("主键或不允许为空的字段<员工姓名>为空！", dt.Rows[3]["错误原因"]);
            // Checking also converts values in place: the key becomes the int 1003 and 性别 is
            // mapped to M.
            Assert.Equal(1003, dt.Rows[2]["员工编号"]);
            Assert.Equal("M", dt.Rows[2]["性别"]);
            Assert.Equal(0.0, dt.Rows[0]["月工资"]);

            dt = icase.GetExcelSheet(Staff);
            // Removing the key column makes the check fail, and ErrInfo names the missing column.
            dt.Columns.Remove("员工编号");
            Assert.False(icase.CheckSourceTable(dt));
            Assert.Equal("缺少关键列<员工编号>", icase.ErrInfo);
        }

        [Fact]
        public void AnalyseInsertsThenUpdatesByKey()
        {
            DataTable dt = icase.AnalyseTableData(Checked());
            // On an empty table the three valid rows give 操作判断 1 and are inserted. The flagged row
            // is skipped and gets DBNull.
            Assert.Equal(new object[] { 1, 1, 1, DBNull.Value }, Array.ConvertAll(dt.Select(), r => r["操作判断"]));
            Assert.Equal(new object[] { "成功!", "成功!", "成功!", "跳过" }, Array.ConvertAll(dt.Select(), r => r["结果"]));
            Assert.True(Has("工号=1002 AND 姓名='王五' AND 工资=0 AND 性别='F'"));
            Assert.False(Has("工号=1004"));

            string errInfo = string.Empty;
            // After every name is overwritten, the same rows give 2, and the table again holds the
            // sheet's values.
            db.executeSQL("UPDATE 员工 SET 姓名='x'", null, ref errInfo);
            dt = icase.AnalyseTableData(Checked());
            Assert.Equal(new object[] { 2, 2, 2, DBNull.Value }, Array.ConvertAll(dt.Select(), r => r["操作判断"]));
            Assert.Equal("成功!", dt.Rows[0]["结果"]);
            Assert.True(Has("工号=1001 AND 姓名='李四' AND 工资=6000 AND 性别='M'"));

            db.executeSQL("DELETE FROM 员工 WHERE 工号=1002", null, ref errInfo);
            dt = Checked();
            // The extra 操作 column steers each row. "d" gives -1 and deletes 1001, "X" gives 0 and
            // leaves 1002 absent, and a blank keeps the key-based result of 2.
            dt.Columns.Add("操作");
            dt.Rows[0]["操作"] = "d";
            dt.Rows[1]["操作"] = "X";
            Assert.Equal(new object[] { -1, 0, 2, DBNull.Value }, Array.ConvertAll(icase.AnalyseTableData(dt).Select(), r => r["操作判断"]));
            Assert.False(Has("工号 IN (1001, 1002)"));
        }

        [Fact]
        public void BeginImportInsertsConvertedRows()
        {
            DataTable dt = icase.GetExcelSheet(Staff);
            dt.Rows[0]["员工姓名"] = "2024-01-05 10:30:00";
            dt.Rows[3]["入职日期"] = "x";
            // A length of 15 on the name target and an empty default for 入职日期 lead the test to
            // expect the date-like name stored as 2024-01-05, three rows imported, and row 4's bad
            // date reported in ErrInfo.
            icase.mappingItem.mapList[1].targetField.Length = 15;
            icase.mappingItem.mapList[3].targetField.DefaultValue = "";
            Assert.Equal(3, icase.BeginImport(Staff, dt));
            Assert.True(Has("工号=1001 AND 姓名='2024-01-05'"));
            Assert.True(Has("工号=1002 AND 工资=0 AND 入职日期 LIKE '2022-05-10%'"));
            Assert.StartsWith(" 第4行 字段名: 入职日期 错误消息", icase.ErrInfo);
        }

        [Fact]
        public void ChangeValueRules()
        {
            string err;
            // map builds a Mapping whose source field has length 2 and default 女, while the data
            // type, nullability and enum text vary.
            Func<int, int, string, Mapping> map = (type, allowNull, enumText) => new Mapping
            {
                sourceField = new Field { FieldName = "f", DataType = type, AllowNull = allowNull, Length = 2, DefaultValue = "女", EnumText = enumText }
            };
            // Type 1 trims " 12 " and converts it to 12 with an empty error. Text longer than 2
            // comes back unchanged with a length error.
            Assert.Equal(12, map(1, 0, null).ChangeValue(" 12 ", out err));
            Assert.Equal("", err);
            Assert.Equal("abc", map(0, 1, null).ChangeValue("abc", out err));
            Assert.Equal("字段<f>超出最大长度2！", err);
            // Enum text lists display:value pairs. A required field with an unknown item keeps the
            // input and reports it, while an optional one falls back to the default 女, which
            // itself maps to F.
            Assert.Equal("M", map(4, 0, "男:M|女:F").ChangeValue("男", out err));
            Assert.Equal("x", map(4, 0, "男:M|女:F").ChangeValue("x", out err));
            Assert.Equal("字段<f>为枚举类型，但枚举项中没有找到'x'！", err);
            Assert.Equal("F", map(4, 1, "男:M|女:F").ChangeValue("x", out err));
            Assert.Equal("", err);
            Mapping optionalNumber = map(2, 1, null);
            optionalNumber.sourceField.DefaultValue = "1.5";
            Assert.Equal(1.5, optionalNumber.ChangeValue("x", out err));
            Assert.Equal("M", map(4, 1, "男:M|女:F").ChangeValue("男", out err));
            //选填字段的默认值也无法转换时报错
            Assert.Equal("女", map(4, 1, "男:M").ChangeValue("x", out err));
            Assert.Equal("字段<f>为枚举类型，但枚举项中没有找到'女'！", err);
            map(4, 1, "").ChangeValue("x", out err);
            Assert.Equal("字段<f>为枚举类型，但没有找到枚举项！", err);
            // For types 1 to 3, an empty optional value returns the unconvertible default 女 with
            // an error ending in 时失败！.
            foreach (int type in new[] { 1, 2, 3 })
            {
                Assert.Equal("女", map(type, 1, null).ChangeValue("", out err));
                Assert.EndsWith("时失败！", err);
            }
        }
    }
}
