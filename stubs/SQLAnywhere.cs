// Stand-in for the SQL Anywhere client, iAnywhere.Data.SQLAnywhere, which can't be had: it reads
// SQL Anywhere connection strings and hands on to PostgreSQL through Npgsql. Of SQL Anywhere's own
// statements it takes the two grants that ConnectionManager sends; every other statement goes to
// PostgreSQL as it is.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace iAnywhere.Data.SQLAnywhere
{
    /// <summary>UID, PWD, DBN, Host (host or host:port) and Pooling; values may stand in double quotes.</summary>
    public class SAConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SAConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string UserID
        {
            get { return Read("UID"); }
            set { this["UID"] = value; }
        }

        public string Password
        {
            get { return Read("PWD"); }
            set { this["PWD"] = value; }
        }

        public bool Pooling
        {
            get { return !"false".Equals(Read("Pooling"), StringComparison.OrdinalIgnoreCase); }
            set { this["Pooling"] = value; }
        }

        internal string Read(string key)
        {
            object value;
            return TryGetValue(key, out value) ? value.ToString() : null;
        }
    }

    public class SAConnection : IDisposable
    {
        internal readonly NpgsqlConnection Inner;

        public SAConnection(string connectionString)
        {
            var sa = new SAConnectionStringBuilder(connectionString);
            var host = (sa.Read("Host") ?? "localhost").Split(':');
            var pg = new NpgsqlConnectionStringBuilder
            {
                Host = host[0],
                Username = sa.UserID,
                Password = sa.Password,
                Database = sa.Read("DBN"),
                Pooling = sa.Pooling
            };
            if (host.Length > 1)
            {
                pg.Port = int.Parse(host[1]);
            }
            Inner = new NpgsqlConnection(pg.ConnectionString);
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public SACommand CreateCommand()
        {
            return new SACommand(this);
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class SACommand : IDisposable
    {
        private static readonly Regex GrantConnect = new Regex(
            @"^\s*GRANT\s+CONNECT\s+TO\s+(\w+)\s+IDENTIFIED\s+BY\s+""([^""]*)""\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex GrantSelect = new Regex(
            @"^\s*GRANT\s+SELECT\s+ON\s+(\w+)\.(\w+)\s+TO\s+(\w+)\s+FROM\s+\w+\s*$", RegexOptions.IgnoreCase);

        private readonly SAConnection connection;

        internal SACommand(SAConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        /// <summary>
        /// GRANT CONNECT creates the login role, or sets its password; GRANT SELECT grants use of
        /// the schema and select on the view. The role keeps the case that the login uses, and the
        /// schema and view names fold to lower case as unquoted PostgreSQL names do.
        /// </summary>
        public int ExecuteNonQuery()
        {
            var connect = GrantConnect.Match(CommandText);
            if (connect.Success)
            {
                return Execute(BuildStatement(
                    "SELECT format(CASE WHEN EXISTS (SELECT FROM pg_roles WHERE rolname = @role) THEN 'ALTER' ELSE 'CREATE' END"
                    + " || ' ROLE %I LOGIN PASSWORD %L', @role, @password)",
                    "role", connect.Groups[1].Value, "password", connect.Groups[2].Value));
            }
            var select = GrantSelect.Match(CommandText);
            if (select.Success)
            {
                return Execute(BuildStatement(
                    "SELECT format('GRANT USAGE ON SCHEMA %1$I TO %3$I; GRANT SELECT ON %1$I.%2$I TO %3$I', lower(@schema), lower(@view), @role)",
                    "schema", select.Groups[1].Value, "view", select.Groups[2].Value, "role", select.Groups[3].Value));
            }
            return Execute(CommandText);
        }

        public IDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        /// <summary>
        /// SQL Anywhere holds several open readers on one connection and Npgsql does not, so the
        /// whole result comes back buffered, with the provider's CLR types.
        /// </summary>
        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            using (var command = new NpgsqlCommand(CommandText, connection.Inner))
            using (var reader = command.ExecuteReader(behavior))
            {
                var table = new DataTable();
                table.Load(reader);
                return table.CreateDataReader();
            }
        }

        private int Execute(string sql)
        {
            using (var command = new NpgsqlCommand(sql, connection.Inner))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>PostgreSQL quotes the given names and password into the statement itself.</summary>
        private string BuildStatement(string formatQuery, params string[] namesAndValues)
        {
            using (var command = new NpgsqlCommand(formatQuery, connection.Inner))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    command.Parameters.AddWithValue(namesAndValues[i], namesAndValues[i + 1]);
                }
                return (string)command.ExecuteScalar();
            }
        }

        public void Dispose()
        { }
    }
}
