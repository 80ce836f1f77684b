// Stands in for System.Data.OleDb, which has no provider under Mono: the members that bguardMUI,
// zenmeLia and PrinterCountersListener call, handing the SQL on to Mono.Data.Sqlite. The Data
// Source of the connection string names the SQLite file (other parts, such as Provider, are
// ignored). Parameters bind to the ? markers by position, their names ignored, as in OLE DB.
// NOW() and GETDATE() give the local date and time, TRUNCATE TABLE t runs as DELETE FROM t, and
// ExecuteScalar gives integer values as Int32, as the OLE DB providers give COUNT(*).
// Compiled as source into each project that uses OleDb (OleDb.props); the local types win over
// System.Data's (warning CS0436).
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(Now));
            SqliteFunction.RegisterFunction(typeof(GetDate));
        }

        public OleDbConnection(string connectionString)
        {
            // Without a Data Source the connection is made and fails at Open, as OLE DB's does.
            var parts = new DbConnectionStringBuilder { ConnectionString = connectionString };
            parts.TryGetValue("Data Source", out object source);
            Sqlite = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = (string)source ?? "",
                FailIfMissing = true,
            }.ConnectionString);
        }

        public ConnectionState State => Sqlite.State;

        public void Open() => Sqlite.Open();

        public void Close() => Sqlite.Close();

        public OleDbCommand CreateCommand() => new OleDbCommand(null, this);

        public void Dispose() => Sqlite.Dispose();

        [SqliteFunction(Name = "NOW", Arguments = 0, FuncType = FunctionType.Scalar)]
        class Now : SqliteFunction
        {
            public override object Invoke(object[] args) => DateTime.Now;
        }

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        class GetDate : Now
        {
        }
    }

    internal class OleDbCommand : IDisposable
    {
        public OleDbCommand()
        {
        }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public OleDbConnection Connection { get; set; }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = ToSqlite()) return cmd.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader() => new OleDbDataReader(ToSqlite().ExecuteReader());

        public object ExecuteScalar()
        {
            using (SqliteCommand cmd = ToSqlite())
            {
                object value = cmd.ExecuteScalar();
                return value is long n && n >= int.MinValue && n <= int.MaxValue ? (int)n : value;
            }
        }

        public void Dispose()
        {
        }

        SqliteCommand ToSqlite()
        {
            string sql = Regex.Replace(CommandText, @"^\s*TRUNCATE\s+TABLE\b", "DELETE FROM", RegexOptions.IgnoreCase);
            var cmd = new SqliteCommand(sql, Connection.Sqlite);
            foreach (object value in Parameters.Values)
            {
                cmd.Parameters.Add(new SqliteParameter { Value = value });
            }
            return cmd;
        }
    }

    internal class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        public void AddWithValue(string parameterName, object value) => Values.Add(value);
    }

    internal class OleDbDataReader : IDisposable
    {
        readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public object this[string name] => reader[name];

        public bool IsClosed => reader.IsClosed;

        public bool Read() => reader.Read();

        public void Close() => reader.Close();

        public void Dispose() => reader.Dispose();
    }
}
