/*
 * Holds the configuration that maps the columns of a spreadsheet sheet onto a database table, and
 * converts single cell values by that configuration. A MappingItem names the target table, the
 * sheet and where source files are found, and keeps an ordered list of Mapping entries, each
 * pairing a source Field with a target Field. Mapping.ChangeValue checks and converts one raw
 * value by the source field's DataType code, reports most problems through its out error text, and
 * falls back to the field's DefaultValue for optional fields. GetPrimaryMapping finds the entry
 * whose target is flagged as the key.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DataAccess;

namespace ExcelData
{
    [Serializable()]
    public class MappingItems
    {
        /// <summary>
        /// Wrapper list, so that a whole set of MappingItem entries can be serialized as one
        /// object.
        /// </summary>
        public List<MappingItem> mappingItems = new List<MappingItem>();
    }

    [Serializable()]
    public  class MappingItem //数据映射对象
    {
        public string Name{ set; get; }
        public string TargetTableName { set; get; }
        public string FileSearchPattern { set; get; }
        
        public string ExcelTableSheetName { set; get; }
        public string sourceDataFileDirection { set; get; }
        /// <summary>
        /// Ordered source-to-target pairs; ICase builds the target columns and the insert and
        /// update column lists in this order.
        /// </summary>
        public List<Mapping> mapList = new List<Mapping>();

        /// <summary>
        /// Returns the first mapping whose target field has IsPrimary equal to 1, or null when none
        /// does. With several flagged entries the earliest wins, and ICase.AnalyseTableData throws
        /// when null comes back.
        /// </summary>
        public Mapping GetPrimaryMapping()
        {
            foreach (Mapping map in mapList)
            {
                if (map.targetField.IsPrimary == 1)
                {
                    return map;
                }
            }
            return null;
        }
    }

    [Serializable()]
    public class Field//字段属性对象
    {
        public string FieldName { set; get; }
        /// <summary>
        /// Stored as an int; only the value 1 marks a key, and any other value means not a key.
        /// </summary>
        public int IsPrimary { set; get; }
        /// <summary>
        /// Type code read by ChangeValue: 0 string, 1 int, 2 double, 3 DateTime, 4 enum lookup; any
        /// other code makes ChangeValue throw.
        /// </summary>
        public int DataType { set; get; }
        /// <summary>
        /// Maximum text length; ChangeValue compares the trimmed string length with it, and
        /// ICase.TransportTable treats -1 as no limit.
        /// </summary>
        public int Length { set; get; }
        /// <summary>
        /// The value 0 marks the field as required; ChangeValue reports an empty value only when
        /// this is 0 or the field is a key.
        /// </summary>
        public int AllowNull { set; get; }
        public string DefaultValue { set; get; }
        /// <summary>
        /// Lookup table written as key:value pairs separated by '|'. For example, "A:1|B:2" turns
        /// the input "b" into "2", because keys are trimmed and compared without regard to case.
        /// </summary>
        public string EnumText { set; get; }
    }
    [Serializable()]
    public class Mapping//映射关系对象
    {
        public Field sourceField { set; get; }
        public Field targetField { set; get; }
        /// <summary>
        /// On success err is empty and the converted value is returned. On failure err holds the
        /// message, and the return is the original obj, the trimmed text or null, depending on the
        /// case.
        /// </summary>
        public object ChangeValue(object obj, out string err)
        {//转换数据类型之间的不兼容性
         //前置条件  obj : 必须前经过效验
            err = string.Empty;
            string value = string.Empty;
            switch (sourceField.DataType)
            {
                // For text, the trimmed value always comes back, even when err is set, and a
                // length error overwrites an empty-key error. Example: with Length 5, " abcdefg "
                // returns "abcdefg" together with a length message.
                case 0://string
                    value = Convert.ToString(obj).Trim();
                    if (sourceField.IsPrimary == 1 || sourceField.AllowNull == 0)//检查必要的字段是否为空
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            err = string.Format("主键或不允许为空的字段<{0}>为空！", sourceField.FieldName);

                        }
                    }
                    if (value.Length > sourceField.Length)
                    {
                        err=string.Format("字段<{0}>超出最大长度{1}！", sourceField.FieldName, sourceField.Length);
                  
                    }
                    return value;
                case 1://int
                    value = Convert.ToString(obj).Trim();
                    if (sourceField.IsPrimary == 1 || sourceField.AllowNull == 0)//检查必要的字段是否为空
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            err = string.Format("主键或不允许为空的字段<{0}>为空！", sourceField.FieldName);
                            return null;
                        }
                    }
                    // When parsing fails, a key, a required field, or a value already equal to
                    // DefaultValue ends with an error and the original obj. Otherwise the method
                    // calls itself with DefaultValue; that second call matches the default, so a
                    // default that also fails stops after one retry. An empty optional value takes
                    // the same route, because TryParse fails on empty text. Example: optional
                    // field, default "0", cell "abc" returns 0 with an empty err.
                    int intTemp = 0;
                    if(int.TryParse(value, out intTemp))
                    {
                        return intTemp;
                    }
                    else
                    {
                        if (sourceField.IsPrimary == 1 || sourceField.AllowNull == 0 || Equals(obj, sourceField.DefaultValue))//必要的字段, 或默认值也无法转换
                        {
                            err = string.Format("字段<{0}>转换成整数时失败！", sourceField.FieldName);
                            return obj;
                        }
                        else
                        {
                            return this.ChangeValue(sourceField.DefaultValue, out err);
                        }
                    }
                case 2://double
                    value = Convert.ToString(obj).Trim();
                    if (sourceField.IsPrimary == 1 || sourceField.AllowNull == 0)//检查必要的字段是否为空
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            err = string.Format("主键或不允许为空的字段<{0}>为空！", sourceField.FieldName);
                            return null;
                        }
                    }
                    // Uses the same empty check and default retry as the int case, parsing with
                    // double.TryParse in the current culture.
                    double doubleTemp = 0.0;
                    if (double.TryParse(value, out doubleTemp))
                    {
                        err = string.Empty;
                        return doubleTemp;
                    }
                    else
                    {
                        if (sourceField.IsPrimary == 1 || sourceField.AllowNull == 0 || Equals(obj, sourceField.DefaultValue))//必要的字段, 或默认值也无法转换
                        {
                            err = string.Format("字段<{0}>转换成整数时失败！", sourceField.FieldName);
                            return obj;
                        }
                        else
                        {
                            return this.ChangeValue(sourceField.DefaultValue, out err);
                        }
                    }
                case 3://DateTime
                    value = Convert.ToString(obj).Trim();
                    if (sourceField.IsPrimary == 1 || sourceField.AllowNull == 0)//检查必要的字段是否为空
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            err = string.Format("主键或不允许为空的字段<{0}>为空！", sourceField.FieldName);
                            return null;
                        }
                    }
                    // The initial value is overwritten by TryParse, which uses the current
                    // culture; a failure takes the same default retry as the numeric cases.
                    DateTime dt = DateTime.Now;
                    if (DateTime.TryParse(value, out dt))
                    {
                        return dt;
                    }
                    else
                    {
                        if (sourceField.IsPrimary == 1 || sourceField.AllowNull == 0 || Equals(obj, sourceField.DefaultValue))//必要的字段, 或默认值也无法转换
                        {
                            err = string.Format("字段<{0}>转换成整数时失败！", sourceField.FieldName);
                            return obj;
                        }
                        else
                        {
                            return this.ChangeValue(sourceField.DefaultValue, out err);
                        }
                    }
                // EnumText is split on '|' and each entry on ':'. The first entry whose trimmed
                // key matches the input, ignoring case, returns its mapped text as a string. An
                // entry with only a key stops the search at once with an error, even when a later
                // entry would match. Entries with three or more parts are skipped. EnumText must
                // not be null, because Split is called on it.
                case 4:
                    value = Convert.ToString(obj).Trim();
                    string[] enumValue = sourceField.EnumText.Split(new string[1] { "|" },StringSplitOptions.RemoveEmptyEntries);
                       
                    if (enumValue.Length>0)
                    {
                        for (int i = 0; i < enumValue.Length; i++)
                        {
                            string[] enumItem = enumValue[i].Split(new string[] { ":" },StringSplitOptions.RemoveEmptyEntries);
                            if (enumItem.Length == 2)
                            {

                                if (enumItem[0].Trim().ToUpper() == value.ToUpper())
                                {
                                    err = string.Empty;
                                    return enumItem[1];
                                }
                            }
                            else if (enumItem.Length == 1)
                            {
                                err = string.Format("字段<{0}>为枚举类型，但枚举项'{1}'没有值！", sourceField.FieldName,enumItem[0]);
                                return value;
                            }
                        }
                        // No entry matched. Keys, required fields and values already equal to the
                        // default keep the input text with an error; any other field retries with
                        // DefaultValue.
                        if (sourceField.IsPrimary == 1 || sourceField.AllowNull == 0 || Equals(obj, sourceField.DefaultValue))//必要的字段, 或默认值也无法转换
                        {
                            err = string.Format("字段<{0}>为枚举类型，但枚举项中没有找到'{1}'！", sourceField.FieldName,value);
                            return value;
                        }
                        else
                        {
                            return this.ChangeValue(sourceField.DefaultValue, out err);
                        }
                    }
                    else
                    {
                        // EnumText held no non-empty entries; the same fallback rule applies, but
                        // the error case returns the original obj.
                        if (sourceField.IsPrimary == 1 || sourceField.AllowNull == 0 || Equals(obj, sourceField.DefaultValue))//必要的字段, 或默认值也无法转换
                        {
                            err = string.Format("字段<{0}>为枚举类型，但没有找到枚举项！", sourceField.FieldName);
                            return obj;
                        }
                        else
                        {
                            return this.ChangeValue(sourceField.DefaultValue, out err);
                        }
                    }
                   
                // An unknown type code comes out as an exception rather than as an err message.
                default:
                    throw new Exception("未知的数据类型：" + sourceField.DataType);
            }
        }
    }
}
