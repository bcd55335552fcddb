/*
 * Reads Excel workbooks through ExcelDataReader and opens the file again on each call.
 * GetExcelSheets walks every result set of the reader to collect sheet names. GetExcelData moves
 * through result sets until it reaches the named sheet, then copies that sheet's rows into an
 * untyped DataTable, and can turn the first row into column names. The two methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ExcelDataReader;

namespace Utility
{
    public static class ExcelHelper //读取 .xls / .xlsx 工作簿
    {
        //工作表名称, 按工作簿中的顺序
        public static List<string> GetExcelSheets(string file)
        {
            List<string> sheets = new List<string>();
            using (FileStream stream = File.OpenRead(file))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                // The do-while records the current sheet before NextResult moves on, so a workbook
                // with a single sheet still yields one name.
                do
                {
                    sheets.Add(reader.Name);
                } while (reader.NextResult());
            }
            return sheets;
        }

        //读取一个工作表, hasTitle 时第一行为列名; 空单元格为 DBNull
        public static DataTable GetExcelData(string file, string sheet, bool hasTitle)
        {
            DataTable dt = new DataTable(sheet);
            using (FileStream stream = File.OpenRead(file))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                // Sheet names are compared exactly, with ordinal case-sensitive string inequality.
                // When NextResult runs out of sheets, the method returns null rather than an empty
                // table.
                while (reader.Name != sheet)
                {
                    if (!reader.NextResult())
                    {
                        return null;
                    }
                }
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // A null name lets DataTable assign default names such as Column1 and Column2.
                    // The object type keeps each cell in whatever type the reader returns.
                    dt.Columns.Add(null, typeof(object));
                }
                bool titleRow = hasTitle;
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Blank cells come back as null and are stored as DBNull.Value, so every
                        // blank in the table reads the same way.
                        values[i] = reader.GetValue(i) ?? DBNull.Value;
                    }
                    if (titleRow)
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            // Title cells are turned into text and trimmed before they rename the
                            // columns in order. Two equal titles make the rename throw a
                            // DuplicateNameException.
                            dt.Columns[i].ColumnName = Convert.ToString(values[i]).Trim();
                        }
                        titleRow = false;
                    }
                    else
                    {
                        dt.Rows.Add(values);
                    }
                }
            }
            return dt;
        }
    }
}
