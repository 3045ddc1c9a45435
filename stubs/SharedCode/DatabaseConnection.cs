/*
 * Stand-in for the host's database connection: runs the add-in's SQL as given on PostgreSQL through
 * Npgsql, one new (pooled) connection a call; errors go to the log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Npgsql;

namespace SharedCode
{
    /// <summary>
    /// Each call opens its own connection through Open, runs one statement and disposes the
    /// connection before returning. GetValue, GetAllValues, GetDataTable, GetDocumentValue and
    /// ExecuteCommand catch every exception, log it with the SQL and return a fallback: an empty
    /// string, an emptied list, a null table or false. Execute lets exceptions reach its caller
    /// instead, so MyMwPdmApi's host commands must catch them themselves.
    /// </summary>
    internal class DatabaseConnection : IDatabaseConnection
    {
        private readonly string connectionString;

        public DatabaseConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        #region IDatabaseConnection

        public string GetValue(string sql)
        {
            return Scalar(sql);
        }

        public List<string> GetAllValues(string sql)
        {
            List<string> values = new List<string>();
            try
            {
                using (NpgsqlConnection connection = Open())
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(Convert.ToString(reader.GetValue(0)));
                    }
                }
            }
            catch (Exception ex)
            {
                SharedCode.Log.WriteError(ex, "Query failed: " + sql, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                values.Clear();
            }
            return values;
        }

        public DataTable GetDataTable(string sql)
        {
            try
            {
                using (NpgsqlConnection connection = Open())
                using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sql, connection))
                {
                    DataTable table = new DataTable();
                    adapter.Fill(table);
                    return table;
                }
            }
            catch (Exception ex)
            {
                SharedCode.Log.WriteError(ex, "Query failed: " + sql, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                return null;
            }
        }

        public string GetDocumentValue(long docUid, string field)
        {
            return Scalar("SELECT " + field + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " = @uid", new NpgsqlParameter("uid", docUid));
        }

        public bool ExecuteCommand(string sql)
        {
            try
            {
                Execute(sql);
                return true;
            }
            catch (Exception ex)
            {
                SharedCode.Log.WriteError(ex, "Command failed: " + sql, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                return false;
            }
        }

        #endregion IDatabaseConnection

        /// <summary>The first column of the first row as a string ("" for none or NULL); errors are logged and give "".</summary>
        private string Scalar(string sql, params NpgsqlParameter[] parameters)
        {
            try
            {
                using (NpgsqlConnection connection = Open())
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    command.Parameters.AddRange(parameters);
                    return Convert.ToString(command.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                SharedCode.Log.WriteError(ex, "Query failed: " + sql, GetType().FullName, MethodBase.GetCurrentMethod().Name, parameters.Select(p => p.Value).ToArray());
                return "";
            }
        }

        /// <summary>Runs a command with its parameters; the number of rows it touched. Throws on an error.</summary>
        internal int Execute(string sql, params NpgsqlParameter[] parameters)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                return command.ExecuteNonQuery();
            }
        }

        private NpgsqlConnection Open()
        {
            NpgsqlConnection connection = new NpgsqlConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}
