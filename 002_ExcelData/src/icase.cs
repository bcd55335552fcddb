/*
 * Imports one spreadsheet sheet into a DB2 table, driven by a MappingItem. The static connection
 * text must be set before an ICase is created, because the data-access field is built from it
 * during construction. The usual order is: assign mappingItem, load the sheet with GetExcelSheet,
 * then call CheckSourceTable. That call converts cells in place and flags each row in the added
 * 检查结果 and 错误原因 columns. Then AnalyseTableData uses the key mapping to delete, update or insert
 * each unflagged row, and writes the action, the SQL text and the outcome into further added
 * columns. BeginImport is a separate insert-only path that first reshapes rows into a table built
 * from the target fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DataAccess;
using Utility;
using System.IO;

namespace ExcelData
{
    public class ICase
    {
        #region DB
        /// <summary>
        /// Static and shared by all instances. It is read only when an instance is created, so
        /// changing it later leaves existing instances on the old connection.
        /// </summary>
        static string _DBConnectText = string.Empty;
        public static string DBConnectText
        {
            set { _DBConnectText = value; }
        }
        #endregion

        #region data
        /// <summary>
        /// Created once per instance from the connection text that is current at construction;
        /// every query in this class goes through it.
        /// </summary>
        private CDataAccess dataAccess = new CDataAccess(DataBaseType.DB2, _DBConnectText);

        private MappingItem _mappingItem;
        public MappingItem mappingItem
        {
            get { return _mappingItem; }
            set 
            {
                _mappingItem = value;
            }
        }

        /// <summary>
        /// Set only by CheckSourceTable: false on each early rejection, and true once every row has
        /// been checked.
        /// </summary>
        bool checkSourceSuccess = false;
        /// <summary>
        /// Reset at the start of CheckSourceTable. BeginImport and TransportTable append to it, so
        /// messages from several calls pile up until the next check.
        /// </summary>
        string errInfo = string.Empty;
        #endregion

        #region public method

        public bool CheckSourceSuccess
        {
            get { return checkSourceSuccess; }
        }

        public string ErrInfo
        {
            get { return errInfo; }
        }
       
        //import data to databse
        public int BeginImport(string fileName, System.Data.DataTable dt)
        {
            // Returns the number of rows whose insert affected at least one row. TransportTable
            // has already dropped rows that failed conversion into the table from NewTargetTable,
            // and the column names come from that table in mapping order.
            int succTotal = 0;
            try
            {
                string targetTableName = _mappingItem.TargetTableName;
                //transport the source table to the target table structor
                DataTable newTargetTable = this.NewTargetTable();
                DataTable inserTable = this.TransportTable(dt, newTargetTable);
                List<string> cloumnNames = ObjectHelper.GetDataTableColumsList(inserTable);
                //insert all
                for (int j = 0; j < inserTable.Rows.Count; j++)
                {
                    // A row is skipped only when every value's trimmed text is empty, and DBNull
                    // prints as empty. With three columns of which two are blank, the row is still
                    // inserted.
                    int emptyCount = 0;
                    List<object> cloumnValues = ObjectHelper.GetDataTableValuesList(inserTable, j);
                    for (int i = 0; i < cloumnValues.Count; i++)
                    {
                        if (cloumnValues[i].ToString().Trim().Length < 1)
                        {
                            emptyCount++;
                        }
                    }
                    if (emptyCount < cloumnValues.Count)
                    {
                        string cmd = dataAccess.BuildSQLInsertCmd(targetTableName, cloumnNames.ToArray());
                        List<DbParameter> param = dataAccess.BuildParameters(cloumnNames.ToArray(), cloumnValues.ToArray());
                        string errinfo = string.Empty;
                        // The per-row error text stays local, so a failed insert only lowers the
                        // returned count.
                        if (dataAccess.executeSQL(cmd, param, ref errinfo) > 0)
                        {
                            succTotal++;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception ends the loop; rows inserted before it stay in the database and
                // are counted in the result.
                errInfo += exp.Message;
            }
            
            return succTotal;
        }

        //transport the source table to the target table or SQL table structor  字段格式的不合法性先在这里转换
        private DataTable TransportTable(DataTable sourceTable, DataTable targetTable)
        {
            // Declared outside the loop so the catch block can name the field being read; it holds
            // the last mapping reached in that row.
            Field targetField = null;
            Field sourceField = null;
            int i = 0;
            for (i = 0; i < sourceTable.Rows.Count; i++)
            {
                // Each source row becomes a new target row, filled by every mapping in order and
                // converted by the target field's DataType. The row is added only if all columns
                // succeed; otherwise it is dropped and the error is appended with a 1-based row
                // number. A missing source column also throws here and drops the row.
                DataRow tgRow = targetTable.NewRow();
                try
                {
                   
                    for (int j = 0; j < _mappingItem.mapList.Count; j++)
                    {
                        targetField = _mappingItem.mapList[j].targetField;
                        sourceField = _mappingItem.mapList[j].sourceField;
                        object value = sourceTable.Rows[i][sourceField.FieldName.Trim()];
                        object dbValue = DBNull.Value;
                        if (targetField.DataType == 0)//string
                        {
                            string str = value.ToString().Trim();
                            // Only overlong text is altered, and only when Length is not -1.
                            // Quotes are doubled, text that parses as a date-time is rewritten as
                            // yyyy-MM-dd (10 characters), and the result is cut to Length.
                            // Example: Length 3 and "abcdef" gives "abc".
                            if (str.Length > targetField.Length && targetField.Length != -1)
                            {
                                str = str.Replace("'", "''");
                                DateTime dt;
                                if (DateTime.TryParse(str, out dt))
                                {
                                    str = dt.ToString("yyyy-MM-dd");
                                }
                                dbValue = str.Substring(0, Math.Min(str.Length, targetField.Length));

                            }
                            else
                            {
                                dbValue = str;
                            }
                        }
                        else if (targetField.DataType == 1)//int
                        {
                            // On a parse failure the target DefaultValue is tried, and if that
                            // also fails, TryParse leaves 0. A null DefaultValue throws at Trim
                            // and drops the row.
                            int tg = 0;
                            if (!int.TryParse(value.ToString().Trim(), out tg))
                            {
                                int.TryParse(targetField.DefaultValue.Trim(), out tg);
                            }
                            dbValue = tg;
                        }
                        else if (targetField.DataType == 2)//double
                        {
                            // Same fallback as the int case, ending at 0.0 when both parses fail.
                            double res = 0;
                            if (!double.TryParse(value.ToString().Trim(), out res))
                            {
                                double.TryParse(targetField.DefaultValue.Trim(), out res);
                            }
                            dbValue = res;
                        }
                        else if (targetField.DataType == 3)
                        {
                            // The initial value is overwritten by TryParse. If both the cell and
                            // DefaultValue fail, Convert.ToDateTime throws on bad text and drops
                            // the row, while a null default gives DateTime.MinValue. Only the date
                            // part is kept, as yyyy-MM-dd text.
                            DateTime dt = new DateTime(1900, 1, 1);
                            if (!DateTime.TryParse(value.ToString().Trim(), out dt))
                            {
                                if (!DateTime.TryParse(targetField.DefaultValue, out dt))
                                {
                                    dt = Convert.ToDateTime(targetField.DefaultValue);
                                }
                            }
                            dbValue = dt.ToString("yyyy-MM-dd");
                        }
                        tgRow[targetField.FieldName.Trim()] = dbValue;
                    }
                    targetTable.Rows.Add(tgRow);
                }
                catch (Exception exp)
                {
                    errInfo += string.Format(" 第" + Convert.ToString((i + 1)) + "行 字段名: {0} 错误消息{1}", sourceField.FieldName.Trim(), exp.Message);
                }
            }
            return targetTable;
        }

        //set the updateTable 由映射内容生成新的表格
        private DataTable NewTargetTable()
        {
            // One column per mapping, in mapList order, named by the trimmed target field name and
            // typed by the target DataType: 1 int, 2 double, 3 DateTime, anything else string. Two
            // mappings with the same trimmed target name make Columns.Add throw.
            DataTable tgTable = new DataTable();
            for (int i = 0; i < _mappingItem.mapList.Count; i++)
            {
                Field targetField = _mappingItem.mapList[i].targetField;
                Type cloumnType = typeof(string);
                if (targetField.DataType == 1)//int
                {
                    cloumnType = typeof(int);
                }
                else if (targetField.DataType == 2)//float
                {
                    cloumnType = typeof(double);
                }
                else if (targetField.DataType == 3)//datetime
                {
                    cloumnType = typeof(DateTime);
                }
                tgTable.Columns.Add(targetField.FieldName.Trim(), cloumnType);
            }
            for (int j = 0; j < tgTable.Columns.Count; j++)
            {
                tgTable.Columns[j].ColumnName = tgTable.Columns[j].ColumnName.Trim();
            }
            return tgTable;
        }

        //根据映射定义转换表格数据
        public DataTable AnalyseTableData(DataTable sourceTable)
        {
            //1 . find the key column
            Mapping keyColumn = _mappingItem.GetPrimaryMapping();
            // Needs a key mapping and the 检查结果 column that CheckSourceTable adds, so it must run
            // after that check. It rewrites sourceTable in place and returns the same object.
            if (keyColumn == null)
            {
                throw new Exception("配置文件中没有发现主键列！");
            }
            
            //2 . Update Or Add

            CheckTableColumn(sourceTable, "操作判断", typeof(int), -1);
            // Each column is appended at the end only when it is missing. 操作判断 holds -1 for
            // delete, 2 for update, 1 for insert and 0 for no action; SQL holds the statement
            // text; 结果 holds "成功!" or the error text.
            CheckTableColumn(sourceTable, "SQL", typeof(string), -1);
            CheckTableColumn(sourceTable, "结果", typeof(string), -1);

            // The columns above are added before this check, so an empty table still gains them
            // before the exception is thrown.
            if (sourceTable.Columns.Count < 1 || sourceTable.Rows.Count < 1)
            {
                throw new Exception("没有需要分析的数据！");
            }

            // An optional 操作 column requests deletion with D, - or X, after trimming and in any
            // case.
            bool hasOperateColumn = IsHasColumn(sourceTable, "操作");
            for (int i = 0; i < sourceTable.Rows.Count; i++)
            {
                //判断原始检查是否已经出错
                if (Convert.ToInt32(sourceTable.Rows[i]["检查结果"]) > 0)
                {
                    // Rows that failed CheckSourceTable are marked as skipped and never reach the
                    // database.
                    sourceTable.Rows[i]["结果"] = "跳过";
                }
                else
                {
                    string condition = string.Empty;
                    // The key value becomes a SQL literal: int and double as plain text, DateTime
                    // in quotes, and strings in quotes with each ' doubled, so it's becomes
                    // 'it''s'. Any other runtime type, such as DBNull, leaves the literal empty.
                    object condition_value = sourceTable.Rows[i][keyColumn.sourceField.FieldName];
                    if (condition_value.GetType() == typeof(int) || condition_value.GetType() == typeof(double))
                    {
                        condition = condition_value.ToString();
                    }
                    else if (condition_value.GetType() == typeof(DateTime))
                    {
                        condition = "'" + condition_value.ToString() + "'";
                    }
                    else if (condition_value.GetType() == typeof(String))
                    {
                        condition = "'" + condition_value.ToString().Replace("'", "''") + "'";
                    }
                
                    //更改条件
                    string conditionWhere = keyColumn.targetField.FieldName + "=" + condition;

                    // The count query checks whether a row with this key already exists, which
                    // chooses between delete or update and insert.
                    string sql = dataAccess.BuildSQLSelectCountCmd(_mappingItem.TargetTableName, conditionWhere);

                    //用主键判断是否已经存在此行数据

                    if (dataAccess.hasRow(sql))//如果存在则判断是否删除，如果不是则更新
                    {
                        if (hasOperateColumn
                            && (sourceTable.Rows[i]["操作"].ToString().Trim().ToUpper() == "D"
                            || sourceTable.Rows[i]["操作"].ToString().Trim().ToUpper() == "-"
                            || sourceTable.Rows[i]["操作"].ToString().Trim().ToUpper() == "X"))//切勿处理
                        {
                            string sql1 = dataAccess.BuildSQLDeleteCmd(_mappingItem.TargetTableName, conditionWhere);

                            sourceTable.Rows[i]["操作判断"] = -1;
                            sourceTable.Rows[i]["SQL"] = sql1;
                            string errinfo1 = string.Empty;
                            if (dataAccess.executeSQL(sql1, null, ref errinfo1) > 0)
                            {
                                sourceTable.Rows[i]["结果"] = "成功!";
                            }
                            else
                            {
                                sourceTable.Rows[i]["结果"] = errinfo1;
                            }
                        }
                        else
                        {
                            // The update sets every mapped column, the key included, from cell
                            // values read by source field name. Names and values come from the
                            // same list, so the parameters line up with the columns.
                            List<string> cloumnNames = _mappingItem.mapList.ConvertAll(m => m.targetField.FieldName);
                            List<object> cloumnValues = _mappingItem.mapList.ConvertAll(m => sourceTable.Rows[i][m.sourceField.FieldName]);

                            string sql1 = dataAccess.BuildSQLUpdateCmd(_mappingItem.TargetTableName, cloumnNames.ToArray(), conditionWhere);

                            sourceTable.Rows[i]["操作判断"] = 2;
                            sourceTable.Rows[i]["SQL"] = sql1;

                            List<DbParameter> param2 = dataAccess.BuildParameters(cloumnNames.ToArray(), cloumnValues.ToArray());
                            string errinfo2 = string.Empty;
                            if (dataAccess.executeSQL(sql1, param2, ref errinfo2) > 0)
                            {
                                sourceTable.Rows[i]["结果"] = "成功!";
                            }
                            else
                            {
                                sourceTable.Rows[i]["结果"] = errinfo2;
                            }
                        }
                    }
                    else//不存在则如果不是删除，则添加
                    {
                        if (hasOperateColumn
                                && (sourceTable.Rows[i]["操作"].ToString().Trim().ToUpper() == "D"
                                || sourceTable.Rows[i]["操作"].ToString().Trim().ToUpper() == "-"
                                || sourceTable.Rows[i]["操作"].ToString().Trim().ToUpper() == "X"))//切勿处理
                        {
                            // A delete request for a key that is not in the table is marked 0; no
                            // SQL runs and 结果 stays unset.
                            sourceTable.Rows[i]["操作判断"] = 0;

                        }
                        else
                        {
                            sourceTable.Rows[i]["操作判断"] = 1;

                            // The insert uses the same column and value lists as the update.
                            List<string> cloumnNames = _mappingItem.mapList.ConvertAll(m => m.targetField.FieldName);
                            List<object> cloumnValues = _mappingItem.mapList.ConvertAll(m => sourceTable.Rows[i][m.sourceField.FieldName]);
                            string sql1 = dataAccess.BuildSQLInsertCmd(_mappingItem.TargetTableName, cloumnNames.ToArray());
                            sourceTable.Rows[i]["SQL"] = sql1;
                            List<DbParameter> param3 = dataAccess.BuildParameters(cloumnNames.ToArray(), cloumnValues.ToArray());

                            string errinfo3 = string.Empty;
                            if (dataAccess.executeSQL(sql1, param3, ref errinfo3) > 0)
                            {
                                sourceTable.Rows[i]["结果"] = "成功!";
                            }
                            else
                            {
                                sourceTable.Rows[i]["结果"] = errinfo3;
                            }
                        }
                    }
                }
            }
                
            return sourceTable;
        }

        public DataTable GetExcelSheet(string fileName)
        {
            // An empty sheet name becomes "Sheet1", and a name not found in the workbook is
            // replaced by the first sheet. Either change is written back into the MappingItem, so
            // later calls use it. Returns null when the file is missing or has no sheets.
            if (_mappingItem.ExcelTableSheetName == "")
            {
                _mappingItem.ExcelTableSheetName = "Sheet1";
            }
            //首先检查文件是否存在
            if (!File.Exists(fileName))
            {
                return null;

            }
            List<string> sheetList = ExcelHelper.GetExcelSheets(fileName);
            if (sheetList.Count < 1)
            {
                return null;
            }
            if (!sheetList.Contains(_mappingItem.ExcelTableSheetName))
            {
                _mappingItem.ExcelTableSheetName = sheetList[0];
            }
            DataTable dt = ExcelHelper.GetExcelData(fileName, _mappingItem.ExcelTableSheetName, true);
            return dt;
        }

        /// <summary>
        /// Adds a column only when IsHasColumn finds no match; a non-negative ordinal then moves it
        /// to that position. When two calls both use ordinal 0, the column added later ends up
        /// first.
        /// </summary>
        private void CheckTableColumn(DataTable sourceTable, string name, Type t, int ordinal = -1)
        {
            bool hasIt = IsHasColumn(sourceTable, name);
            if (!hasIt)
            {
                sourceTable.Columns.Add(name.Trim(), t);
                if (ordinal >= 0)
                {
                    sourceTable.Columns[name.Trim()].SetOrdinal(ordinal);
                }
            }
        }

        /// <summary>
        /// Compares names after trimming both sides and ignoring case, so " sql " matches "SQL".
        /// </summary>
        private bool IsHasColumn(DataTable sourceTable, string name)
        {
            bool hasIt = false;
            foreach (DataColumn dc in sourceTable.Columns)
            {
                if (dc.ColumnName.Trim().ToLower() == name.Trim().ToLower())
                {
                    hasIt = true;
                    break;
                }
            }
            return hasIt;
        }

        //检查所取得的表格是否具有要求的格式
        //检查数据格式的合法性
        public bool CheckSourceTable(DataTable sourceTable)
        {
            // Returns false with errInfo set when a key or required source column is missing, or
            // when the table has no rows. Rows that fail their own checks do not make it return
            // false; they are flagged, and the method still returns true.
            errInfo = string.Empty;
            if (_mappingItem == null)
            {
                throw new Exception("mappingItem 不能为空，请先选择需转换的数据种类！");
            }
            if (_mappingItem.mapList.Count < 1)
            {
                throw new Exception("mappingItem 里的映射字段列表为空！");
            }
            foreach (Mapping map in _mappingItem.mapList)
            {
                // This column check uses the source field's flags as well as the target key flag,
                // while CheckRow decides whether a field is required from the target field's
                // flags.
                if (map.sourceField.IsPrimary == 1 || map.targetField.IsPrimary == 1)
                {
                    bool hasKeyColumn = IsHasColumn(sourceTable, map.sourceField.FieldName);
                    if (!hasKeyColumn)
                    {
                        checkSourceSuccess = false;
                        errInfo = string.Format("缺少关键列<{0}>", map.sourceField.FieldName);
                        return false;
                    }
                }
                if (map.sourceField.AllowNull == 0 && !IsHasColumn(sourceTable, map.sourceField.FieldName))
                {
                    checkSourceSuccess = false;
                    errInfo = string.Format("缺少列<{0}>", map.sourceField.FieldName);
                    return false;
                }
            }

            // 检查结果 ends up at position 0 and 错误原因 at position 1; each is added only if missing.
            CheckTableColumn(sourceTable, "错误原因", typeof(string), 0);
            CheckTableColumn(sourceTable, "检查结果", typeof(int), 0);
            if (sourceTable.Rows.Count < 1)
            {
                checkSourceSuccess = false;
                errInfo = "表格中没有包含任何数据";
                return false;
            }
            
            for (int i = 0; i < sourceTable.Rows.Count; i++)
            {
                DataRow currantRow = sourceTable.Rows[i];
                string rowErrTxt = string.Empty;
                // CheckRow rewrites each row in place; 检查结果 becomes 1 with the reason, or 0 with
                // an empty reason.
                if (!CheckRow(currantRow, out rowErrTxt))
                {
                    sourceTable.Rows[i]["检查结果"] = 1;
                    sourceTable.Rows[i]["错误原因"] = rowErrTxt;
                }
                else
                {
                    sourceTable.Rows[i]["检查结果"] = 0;
                    sourceTable.Rows[i]["错误原因"] = string.Empty;
                }
            }
            checkSourceSuccess = true;
            return true;
        }

        private bool CheckRow(DataRow dr, out string  errTxt)
        {
            // Converts the row's cells in place with ChangeValue and stops at the first mapping
            // that fails, so earlier cells in that row are already converted. A key or required
            // target field fails on a missing column or empty text before any conversion.
            errTxt = string.Empty;
            foreach (Mapping map in _mappingItem.mapList)
            {
                if (map.targetField.IsPrimary == 1 || map.targetField.AllowNull == 0)
                {
                    if (!IsHasColumn(dr.Table, map.sourceField.FieldName))
                    {
                        errTxt = string.Format("主键或不允许为空的字段<{0}>为空！", map.sourceField.FieldName);
                        return false;
                    }
                    if (string.IsNullOrEmpty(dr[map.sourceField.FieldName].ToString()))
                    {
                        errTxt = string.Format("主键或不允许为空的字段<{0}>为空！", map.sourceField.FieldName);
                        return false;
                    }
                    //数值转换                 
                    string convertErrtxt = string.Empty;
                    object targetValue = map.ChangeValue(dr[map.sourceField.FieldName], out convertErrtxt);
                    if (string.IsNullOrEmpty(convertErrtxt))
                    {
                        // The converted value replaces the raw cell, so AnalyseTableData later
                        // builds its key literal and parameters from converted values.
                        dr[map.sourceField.FieldName] = targetValue;
                        continue;
                    }
                    else
                    {
                        errTxt = convertErrtxt;
                        return false;
                    }
                }
                else
                {
                    // An optional field without a column first has its DefaultValue converted.
                    // Only if that succeeds is an object-typed column added to the whole table and
                    // filled for this row. Later rows then find the column and convert their own
                    // empty cell through the normal path below.
                    if (!IsHasColumn(dr.Table, map.sourceField.FieldName))//表格中没有此列
                    {
                        {
                            //数值转换                 
                            string convertErrtxt = string.Empty;
                            object targetValue = map.ChangeValue(map.sourceField.DefaultValue, out convertErrtxt);
                            if (string.IsNullOrEmpty(convertErrtxt))
                            {
                                dr.Table.Columns.Add(map.sourceField.FieldName, typeof(object));
                                dr[map.sourceField.FieldName] = targetValue;
                                continue;
                            }
                            else
                            {
                                errTxt = convertErrtxt;
                                return false;
                            }
                        }
                    }

                    //数值转换                 
                    string convertErrtxt2 = string.Empty;
                    object targetValue2 = map.ChangeValue(dr[map.sourceField.FieldName], out convertErrtxt2);

                    if (string.IsNullOrEmpty(convertErrtxt2))
                    {
                        dr[map.sourceField.FieldName] = targetValue2;
                        continue;
                    }
                    else
                    {
                        errTxt = convertErrtxt2;
                        return false;
                    }
                }
            }
            return true;
        }


        #endregion
    }
}
