/*
 * Holds one process-wide CDataAccess. DB stays null until SetDB is called, and each later call
 * replaces it.
 */
namespace DataAccess.DBHelper
{
    public static class TGlobal //全局数据库
    {
        public static CDataAccess DB { get; private set; }

        public static void SetDB(DataBaseType dbType, string connectText)
        {
            DB = new CDataAccess(dbType, connectText);
        }
    }
}
