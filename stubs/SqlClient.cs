// Stand-in for System.Data.SqlClient and SQL Server: only the members RegistrationDataSource calls, handing the work on to SQLite (Microsoft.Data.Sqlite).
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        private SqliteConnection m_connection;

        public SqlConnection(string connectionString)
        {
            // SQLite reads the connection string, so it needs SQLite's form, not SQL Server's.
            m_connection = new SqliteConnection(connectionString);
        }

        internal SqliteConnection Connection
        {
            get
            {
                return m_connection;
            }
        }

        public void Open()
        {
            // SQL Server's scope_identity() gives a decimal; this one gives a long.
            m_connection.Open();

            // T-SQL's scope_identity(): the id of the row this connection inserted last.
            m_connection.CreateFunction("scope_identity", () => SQLitePCL.raw.sqlite3_last_insert_rowid(m_connection.Handle));
        }

        public void Dispose()
        {
            m_connection.Dispose();
        }
    }

    public class SqlParameter
    {
        private string m_name;
        private object m_value;

        /// <summary>
        /// The SqlDbType is ignored; SqlClient would convert the value to it, while here SQLite
        /// infers the type from the value.
        /// </summary>
        public SqlParameter(string name, SqlDbType type)
        {
            m_name = name;
        }

        internal string ParameterName
        {
            get
            {
                return m_name;
            }
        }

        public object Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }
    }

    public class SqlParameterCollection
    {
        private List<SqlParameter> m_parameters = new List<SqlParameter>();

        internal List<SqlParameter> Items
        {
            get
            {
                return m_parameters;
            }
        }

        public SqlParameter Add(SqlParameter parameter)
        {
            m_parameters.Add(parameter);
            return parameter;
        }

        public SqlParameter Add(string name, SqlDbType type)
        {
            return Add(new SqlParameter(name, type));
        }

        public void AddRange(SqlParameter[] parameters)
        {
            m_parameters.AddRange(parameters);
        }
    }

    public class SqlCommand : IDisposable
    {
        private SqliteCommand m_command;
        private SqlParameterCollection m_parameters;

        public SqlCommand(string commandText)
        {
            m_command = new SqliteCommand(commandText);
            m_parameters = new SqlParameterCollection();
        }

        public SqlConnection Connection
        {
            set
            {
                m_command.Connection = value.Connection;
            }
        }

        public SqlParameterCollection Parameters
        {
            get
            {
                return m_parameters;
            }
        }

        public int ExecuteNonQuery()
        {
            return BindParameters().ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return BindParameters().ExecuteScalar();
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(BindParameters().ExecuteReader());
        }

        // The values are taken when the command runs, so that one set after Add still counts.
        private SqliteCommand BindParameters()
        {
            m_command.Parameters.Clear();
            foreach (SqlParameter parameter in m_parameters.Items)
            {
                // A null Value goes as NULL; SqlClient would treat it as a parameter that was not
                // supplied.
                m_command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            }
            return m_command;
        }

        public void Dispose()
        {
            m_command.Dispose();
        }
    }

    public class SqlDataReader : IDisposable
    {
        private SqliteDataReader m_reader;

        internal SqlDataReader(SqliteDataReader reader)
        {
            m_reader = reader;
        }

        public object this[string name]
        {
            get
            {
                // SQLite gives every integer as a long: a BIT column is read as SQL Server gives it, a bool, any other as an int.
                int ordinal = m_reader.GetOrdinal(name);
                object value = m_reader.GetValue(ordinal);
                if (value is long)
                {
                    if (string.Equals(m_reader.GetDataTypeName(ordinal), "BIT", StringComparison.OrdinalIgnoreCase))
                    {
                        return (long)value != 0;
                    }
                    // SqlDataReader gives a BIGINT as a long; here every non-BIT integer becomes
                    // an int, and one outside the int range throws OverflowException.
                    return Convert.ToInt32(value);
                }
                return value;
            }
        }

        public bool Read()
        {
            return m_reader.Read();
        }

        public int GetOrdinal(string name)
        {
            return m_reader.GetOrdinal(name);
        }

        public bool IsDBNull(int ordinal)
        {
            return m_reader.IsDBNull(ordinal);
        }

        public int GetInt32(int ordinal)
        {
            return m_reader.GetInt32(ordinal);
        }

        public string GetString(int ordinal)
        {
            return m_reader.GetString(ordinal);
        }

        public void Dispose()
        {
            m_reader.Dispose();
        }
    }
}
