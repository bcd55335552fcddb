/*
 * Command-line driver for the Excel import. It loads the mapping XML, uses only its first mapping
 * item, and reads the sheet. It then either imports directly, or checks and analyses the rows and
 * prints each row's outcome columns.
 */
using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using ExcelData;

namespace ImportDemo
{
    static class Program
    {
        //ImportDemo.exe MAPPING_XML CONNECT_TEXT EXCEL_FILE [import]
        static int Main(string[] args)
        {
            // The connection text goes into a static property of ICase, set before the instance is
            // created.
            ICase.DBConnectText = args[1];
            MappingItems items;
            using (FileStream stream = File.OpenRead(args[0]))
            {
                items = (MappingItems)new XmlSerializer(typeof(MappingItems)).Deserialize(stream);
            }
            ICase icase = new ICase();
            icase.mappingItem = items.mappingItems[0];
            DataTable dt = icase.GetExcelSheet(args[2]);
            // GetExcelSheet returns null for a missing file, so that case ends with exit code 1.
            if (dt == null)
            {
                Console.WriteLine("文件不存在: " + args[2]);
                return 1;
            }
            // The import path skips CheckSourceTable and prints the count that BeginImport
            // returns.
            if (args.Length > 3 && args[3] == "import")
            {
                Console.WriteLine("导入行数: " + icase.BeginImport(args[2], dt));
                return 0;
            }
            if (!icase.CheckSourceTable(dt))
            {
                Console.WriteLine(icase.ErrInfo);
                return 1;
            }
            foreach (DataRow row in icase.AnalyseTableData(dt).Rows)
            {
                Console.WriteLine("{0}\t{1}\t{2}\t{3}", row["检查结果"], row["错误原因"], row["操作判断"], row["结果"]);
            }
            return 0;
        }
    }
}
