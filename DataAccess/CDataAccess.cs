/*
 * Wraps provider-neutral ADO.NET access. The constructor looks up a DbProviderFactory by the enum
 * member's name. Each public call opens its own connection from the stored connection text, runs
 * one command or a batch, and disposes the connection. The two execute methods report errors
 * through the ref errInfo string instead of throwing, while hasRow lets exceptions through. The
 * insert and update builders write @name placeholders that match the names BuildParameters
 * produces, so a caller passes the same column names to both.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace DataAccess
{
    public enum DataBaseType
    {
        SqlServer,
        DB2
    }

    public class CDataAccess //数据访问对象, 提供者由程序配置按数据库类型名注册
    {
        private DbProviderFactory factory;
        private string connectText;

        public CDataAccess(DataBaseType dbType, string connectText)
        {
            // GetFactory receives the enum name, "SqlServer" or "DB2", so a provider must be
            // registered under exactly that invariant name or the constructor throws.
            this.factory = DbProviderFactories.GetFactory(dbType.ToString());
            this.connectText = connectText;
        }

        private DbConnection Open()
        {
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = connectText;
            conn.Open();
            return conn;
        }

        private static DbCommand NewCommand(DbConnection conn, string sql, List<DbParameter> param)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            if (param != null)
            {
                cmd.Parameters.AddRange(param.ToArray());
            }
            return cmd;
        }

        //在同一个事务中执行全部语句, 任何一条失败则全部回滚 (未提交的事务在释放时回滚)
        public void executeSQLS(string[] sqls, List<DbParameter>[] param, ref string errInfo)
        {
            try
            {
                using (DbConnection conn = Open())
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    for (int i = 0; i < sqls.Length; i++)
                    {
                        // When param is given, it needs an entry for each statement. An entry may
                        // itself be null for a statement without parameters.
                        DbCommand cmd = NewCommand(conn, sqls[i], param == null ? null : param[i]);
                        cmd.Transaction = trans;
                        cmd.ExecuteNonQuery();
                    }
                    // Commit runs only after every statement has succeeded. errInfo is left
                    // untouched on success, so callers reset it before the call, as the tests do.
                    trans.Commit();
                }
            }
            catch (Exception exp)
            {
                errInfo = exp.Message;
            }
        }

        //返回影响的行数, 失败时返回 -1
        public int executeSQL(string sql, List<DbParameter> param, ref string errInfo)
        {
            try
            {
                using (DbConnection conn = Open())
                {
                    return NewCommand(conn, sql, param).ExecuteNonQuery();
                }
            }
            catch (Exception exp)
            {
                errInfo = exp.Message;
                // Returning -1 separates a failure from a statement that succeeds but affects zero
                // rows.
                return -1;
            }
        }

        public bool hasRow(string sql)
        {
            using (DbConnection conn = Open())
            {
                // Expects a scalar query such as the one BuildSQLSelectCountCmd produces. The
                // first value is converted to int, so a count of 3 gives true and a count of 0
                // gives false.
                return Convert.ToInt32(NewCommand(conn, sql, null).ExecuteScalar()) > 0;
            }
        }

        public List<DbParameter> BuildParameters(string[] names, object[] values)
        {
            List<DbParameter> param = new List<DbParameter>();
            for (int i = 0; i < names.Length; i++)
            {
                DbParameter p = factory.CreateParameter();
                // The @ prefix matches the placeholders the builders write. A null value becomes
                // DBNull, and values must be at least as long as names.
                p.ParameterName = "@" + names[i];
                p.Value = values[i] ?? DBNull.Value;
                param.Add(p);
            }
            return param;
        }

        public string BuildSQLInsertCmd(string table, string[] columns)
        {
            // Example: table T with columns a and b gives INSERT INTO T (a,b) VALUES (@a,@b).
            // Table and column names are inserted as they are, without quoting.
            return string.Format("INSERT INTO {0} ({1}) VALUES (@{2})", table, string.Join(",", columns), string.Join(",@", columns));
        }

        public string BuildSQLUpdateCmd(string table, string[] columns, string where)
        {
            string[] sets = Array.ConvertAll(columns, c => c + "=@" + c);
            // The where text is appended as given. Example: columns a and b with where id=@id give
            // UPDATE T SET a=@a,b=@b WHERE id=@id.
            return string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(",", sets), where);
        }

        public string BuildSQLDeleteCmd(string table, string where)
        {
            return string.Format("DELETE FROM {0} WHERE {1}", table, where);
        }

        public string BuildSQLSelectCountCmd(string table, string where)
        {
            return string.Format("SELECT COUNT(*) FROM {0} WHERE {1}", table, where);
        }
    }
}
