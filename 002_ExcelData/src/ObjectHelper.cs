/*
 * Flattens a DataTable into lists: the column names in column order, or one row's cell values
 * copied from ItemArray.
 */
using System.Collections.Generic;
using System.Data;

namespace Utility
{
    public static class ObjectHelper
    {
        public static List<string> GetDataTableColumsList(DataTable dt)
        {
            List<string> names = new List<string>();
            foreach (DataColumn dc in dt.Columns)
            {
                names.Add(dc.ColumnName);
            }
            return names;
        }

        public static List<object> GetDataTableValuesList(DataTable dt, int row)
        {
            // The row index is not checked, so an index outside Rows throws from the indexer.
            return new List<object>(dt.Rows[row].ItemArray);
        }
    }
}
