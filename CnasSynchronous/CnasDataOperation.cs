/*
 * Runs MySQL queries and statements using connection settings held in a DataBaseInfo, one
 * connection per call. Each public method goes through Open for a fresh opened connection,
 * disposes it after one command, and turns any exception into false or null instead of throwing.
 * The factory only constructs a new instance, and instances hold no state.
 */
using CnasSynchrousModel;
using MySqlConnector;
using System;
using System.Data;

namespace CnasSynchronusClient
{
    /// <summary>
    /// CNAS数据库操作的工厂
    /// </summary>
    public static class CnasDataOperationFact
    {
        /// <summary>
        /// 获取CNAS数据库操作对象
        /// </summary>
        public static CnasDataOperation CnasDataOperation()
        {
            return new CnasDataOperation();
        }
    }

    /// <summary>
    /// CNAS数据库（MySQL）操作
    /// </summary>
    public class CnasDataOperation
    {
        /// <summary>
        /// 测试连接，能打开连接时返回 true
        /// </summary>
        public bool TestConnect(DataBaseInfo dataBase)
        {
            try
            {
                // A null dataBase makes Open throw when it reads ServerName, so that case also
                // ends in the catch and returns false.
                using (MySqlConnection conn = Open(dataBase))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 查询数据，失败时返回 null
        /// </summary>
        public DataTable GetTableData(DataBaseInfo dataBase, string sql)
        {
            try
            {
                using (MySqlConnection conn = Open(dataBase))
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn))
                {
                    DataTable dt = new DataTable();
                    // A query that matches nothing still fills a table with zero rows, which keeps
                    // a real empty result apart from the null returned on error.
                    adapter.Fill(dt);
                    return dt;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 执行插入语句，插入了数据时返回 true
        /// </summary>
        public bool InsertTableData(DataBaseInfo dataBase, string sql)
        {
            try
            {
                using (MySqlConnection conn = Open(dataBase))
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    // ExecuteNonQuery returns the affected row count, so a statement that succeeds
                    // but affects 0 rows also yields false, the same as an error.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static MySqlConnection Open(DataBaseInfo dataBase)
        {
            // Returns an already opened connection, so the caller owns it and must dispose it.
            // Connection failures throw from here into the callers' catch blocks.
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder
            {
                Server = dataBase.ServerName,
                Port = (uint)dataBase.Port,
                Database = dataBase.DataBaseName,
                UserID = dataBase.UserName,
                Password = dataBase.Password
            };
            MySqlConnection conn = new MySqlConnection(builder.ConnectionString);
            conn.Open();
            return conn;
        }
    }
}
