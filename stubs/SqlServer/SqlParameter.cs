// Stand-in for SQL Server's System.Data.SqlClient.SqlParameter and SqlParameterCollection: a
// name and a value, handed to SQLite by SqlCommand. Only the members that WT2EC calls are written.
using System.Collections;
using System.Collections.Generic;

namespace System.Data.SqlClient
{
    public sealed class SqlParameter
    {
        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; }

        public object Value { get; }
    }

    public sealed class SqlParameterCollection : IEnumerable
    {
        private readonly List<SqlParameter> _parameters = new List<SqlParameter>();

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            SqlParameter parameter = new SqlParameter(parameterName, value);
            _parameters.Add(parameter);
            return parameter;
        }

        public void Clear() => _parameters.Clear();

        public IEnumerator GetEnumerator() => _parameters.GetEnumerator();
    }
}
