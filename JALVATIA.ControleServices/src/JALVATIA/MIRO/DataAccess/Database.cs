using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Npgsql;

namespace JALVATIA.MIRO.DataAccess
{
    /// <summary>
    /// Toegang tot de MIRO-databank op PostgreSQL (schema: JALVATIA.ControleServices/sql/schema.sql). Tabel- en
    /// kolomnamen komen uit de code van de business laag, waarden gaan altijd als parameter mee.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// The connection string named MIRO in the caller's .config, else the environment variable
        /// MIRO_CONNECTIONSTRING, else the local database that .ci/run creates.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["MIRO"];
                if (setting != null)
                    return setting.ConnectionString;
                string environment = Environment.GetEnvironmentVariable("MIRO_CONNECTIONSTRING");
                if (!string.IsNullOrEmpty(environment))
                    return environment;
                return "Host=localhost;Database=miro;Username=miro;Password=miro";
            }
        }

        /// <summary>
        /// De rijen van de tabel waarvan de kolom gelijk is aan de waarde (alle rijen als de kolom
        /// null is), geordend op id.
        /// </summary>
        public static DataTable Select(string table, string column, int value)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM " + table + (column == null ? "" : " WHERE " + column + " = @value") + " ORDER BY id", connection))
            {
                command.Parameters.AddWithValue("value", value);
                connection.Open();
                DataTable rows = new DataTable();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    rows.Load(reader);
                }
                return rows;
            }
        }

        /// <summary>
        /// Voegt een rij toe en geeft de nieuwe id terug.
        /// </summary>
        public static int Insert(string table, Dictionary<string, object> values)
        {
            string columns = string.Join(", ", values.Keys);
            string parameters = "@" + string.Join(", @", values.Keys);
            return (int)Execute("INSERT INTO " + table + " (" + columns + ") VALUES (" + parameters + ") RETURNING id", values);
        }

        public static void Update(string table, int id, Dictionary<string, object> values)
        {
            List<string> assignments = new List<string>();
            foreach (string column in values.Keys)
            {
                assignments.Add(column + " = @" + column);
            }
            values["id"] = id;
            Execute("UPDATE " + table + " SET " + string.Join(", ", assignments) + " WHERE id = @id", values);
        }

        private static object Execute(string sql, Dictionary<string, object> values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    command.Parameters.AddWithValue(value.Key, value.Value);
                }
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
