/*
 * Opens connections to the SQLite database named by ConnectionString and hands out DAOs bound to
 * them. A caller gets an IExecuteSql from GetExecuteSql and passes it to one of the driver's
 * Get...Dao methods. That method returns 0 with a DAO, or -1 with null when no connection was
 * given. The caller finally passes the connection to Release_DbConnection. All DAOs made from one
 * connection share it, so it is released only after the last DAO call.
 */
using System;
using Brilator.KMS.DAO.DBAccess;
using Microsoft.Data.Sqlite;

namespace Brilator.KMS.DAO
{
    /// <summary>
    /// 数据访问入口：数据库连接与 DAO 驱动
    /// </summary>
    public static class DaoManager
    {
        /// <summary>the SQLite database's connection string ("Data Source=kms.db"), set by the caller</summary>
        public static string ConnectionString;
        public static readonly SqliteDaoDriver daoDriver = new SqliteDaoDriver();

        /// <summary>opens the existing database read-write; null where it cannot be opened</summary>
        public static IExecuteSql GetExecuteSql()
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder(ConnectionString);
            // ReadWrite mode opens an existing database without creating one. A missing or
            // unopenable file makes Open throw SqliteException, and the method then returns null
            // instead of a connection.
            builder.Mode = SqliteOpenMode.ReadWrite;
            SqliteConnection connection = new SqliteConnection(builder.ToString());
            try
            {
                connection.Open();
                return new ExecuteSql(connection);
            }
            catch (SqliteException)
            {
                // The connection that failed to open is disposed here, because no wrapper will own
                // it.
                connection.Dispose();
                return null;
            }
        }

        public static void Release_DbConnection(IExecuteSql executeSql)
        {
            // Calling Close on a null executeSql throws, so only connections that actually opened
            // are released through here.
            executeSql.Close();
        }
    }

    /// <summary>
    /// SQLite 的 DAO 驱动：每个 DAO 接口一个对象，没有连接时返回 -1
    /// </summary>
    public class SqliteDaoDriver
    {
        public int GetAttDao(out IAttDao dao, IExecuteSql executeSql)
        {
            return getDao(out dao, executeSql, e => new AttDao(e));
        }

        public int GetCalculatedDao(out ICalculatedDao dao, IExecuteSql executeSql)
        {
            return getDao(out dao, executeSql, e => new CalculatedDao(e));
        }

        public int GetRcdDao(out IRcdDao dao, IExecuteSql executeSql)
        {
            // RcdDao and EmployeeDao take no connection, and this lambda ignores it. A null
            // connection still yields -1, because getDao checks before calling the factory.
            return getDao(out dao, executeSql, e => new RcdDao());
        }

        public int GetEmployeeDao(out IEmployeeDao dao, IExecuteSql executeSql)
        {
            return getDao(out dao, executeSql, e => new EmployeeDao());
        }

        public int GetVersionDao(out IversionDao dao, IExecuteSql executeSql)
        {
            return getDao(out dao, executeSql, e => new VersionDao(e));
        }

        public int GetRuleDao(out IRuleDao dao, IExecuteSql executeSql)
        {
            return getDao(out dao, executeSql, e => new RuleDao(e));
        }

        private static int getDao<T>(out T dao, IExecuteSql executeSql, Func<IExecuteSql, T> create) where T : class
        {
            // The factory runs only for a non-null connection. The result is 0 when a DAO was
            // created and -1 when dao is null.
            dao = executeSql == null ? null : create(executeSql);
            return dao == null ? -1 : 0;
        }
    }
}
