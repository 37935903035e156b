using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace Common
{
    /// <summary>
    /// The local SQLite database: a file in the program's folder, created with the program's schema.sql.
    /// </summary>
    public class SQLiteConn
    {
        private static readonly SQLiteConn instance = new SQLiteConn();
        private readonly string dbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lanrinia.db");
        private readonly string schemaFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql");

        public static SQLiteConn GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Opens the database, creating the file if needed, and runs the schema (CREATE ... IF NOT EXISTS).
        /// </summary>
        public void initDB()
        {
            string schema = File.ReadAllText(schemaFile);
            using (SQLiteConnection conn = CreateConn())
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = schema;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// An open connection that the caller disposes.
        /// </summary>
        public SQLiteConnection CreateConn(string file = null)
        {
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + (file ?? dbFile));
            conn.Open();
            return conn;
        }

        public DataTable getDataTable(string sql)
        {
            DataTable dt = new DataTable();
            using (SQLiteConnection conn = CreateConn())
            using (SQLiteCommand cmd = conn.CreateCommand())
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
            {
                cmd.CommandText = sql;
                adapter.Fill(dt);
            }
            return dt;
        }

        public int getCount(string sql)
        {
            using (SQLiteConnection conn = CreateConn())
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
    }
}
