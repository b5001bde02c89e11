// Stand-in for SQL Server's System.Data.SqlClient.SqlConnection: SQL Server can't be had here, so
// the tool store is a SQLite file (Mono.Data.Sqlite) named by the connection string's Database=
// value. Only the members that WT2EC calls are written.
using System;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;

        public SqlConnection(string connectionString)
        {
            string database = connectionString.Split(';')
                .Select(token => token.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2 && pair[0].Trim().Equals("Database", StringComparison.OrdinalIgnoreCase))
                .Select(pair => pair[1].Trim())
                .FirstOrDefault();
            // Like a server that doesn't know the database, a missing file fails on Open.
            Sqlite = new SqliteConnection("Data Source=" + database + ";FailIfMissing=True");
        }

        public ConnectionState State => Sqlite.State;

        public void Open() => Sqlite.Open();

        public void Close() => Sqlite.Close();

        public void Dispose() => Sqlite.Dispose();
    }
}
