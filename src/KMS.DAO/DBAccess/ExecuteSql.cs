/*
 * Wraps one open SqliteConnection so the DAOs can run SQL with positional values bound to @p0, @p1
 * and so on in argument order. Both execute methods build their command the same way.
 * ExecuteNonQuery disposes its own command, while ExecuteReader returns the reader for the caller
 * to read and dispose. Close disposes the connection.
 */
using System;
using Microsoft.Data.Sqlite;

namespace Brilator.KMS.DAO.DBAccess
{
    /// <summary>
    /// 打开的数据库连接，DAO 在其上执行 SQL；SQL 中的参数依次写作 @p0, @p1 ...
    /// </summary>
    public interface IExecuteSql
    {
        int ExecuteNonQuery(string sql, params object[] values);
        SqliteDataReader ExecuteReader(string sql, params object[] values);
        void Close();
    }

    public class ExecuteSql : IExecuteSql
    {
        private readonly SqliteConnection connection;

        public ExecuteSql(SqliteConnection connection)
        {
            this.connection = connection;
        }

        public int ExecuteNonQuery(string sql, params object[] values)
        {
            using (SqliteCommand command = createCommand(sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        public SqliteDataReader ExecuteReader(string sql, params object[] values)
        {
            return createCommand(sql, values).ExecuteReader();
        }

        public void Close()
        {
            // After this the wrapper can no longer run SQL, so every DAO that shares it is done
            // once it is released.
            connection.Dispose();
        }

        private SqliteCommand createCommand(string sql, object[] values)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                // Position sets the name, so values[2] binds to @p2. A null becomes DBNull.Value,
                // which SQLite stores as NULL, for example normal?.ShiftOrder when a result is not
                // a ShiftResultNormal.
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}
