// Stand-in for SQL Server's System.Data.SqlClient.SqlCommand: hands the statement and its
// parameters to SQLite through Mono.Data.Sqlite. Only the members that WT2EC calls are written.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : IDisposable
    {
        public SqlCommand(string commandText, SqlConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public SqlConnection Connection { get; set; }

        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = CreateSqliteCommand())
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// SQLite returns integers as Int64; SQL Server's INT columns and aggregates come back as
        /// Int32, which is what the callers cast to.
        /// </summary>
        public object ExecuteScalar()
        {
            using (SqliteCommand command = CreateSqliteCommand())
            {
                object result = command.ExecuteScalar();
                return result is long value ? (object)checked((int)value) : result;
            }
        }

        public void Dispose()
        {
        }

        private SqliteCommand CreateSqliteCommand()
        {
            SqliteCommand command = new SqliteCommand(CommandText, Connection.Sqlite);
            // SQL Server ignores a parameter that the statement doesn't name; SQLite is given only
            // those it names.
            foreach (SqlParameter parameter in Parameters)
                if (CommandText.Contains(parameter.ParameterName))
                    command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value));
            return command;
        }
    }
}
