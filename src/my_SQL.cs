/*
 * Wraps one MySqlConnector connection, opened at construction, and runs SELECT queries into a
 * DataTable. The last result is read back by row count and cell text, and each Query replaces the
 * previous rows.
 */
namespace my_SQL
{
    using System;
    using System.Data;
    using MySqlConnector;

    public class my_SQL
    {
        private MySqlConnection connection;
        private DataTable rows = new DataTable();

        //ER_DB_SERVER, where set, points the connection at another server
        public my_SQL(string server, string port, string user, string password, string database)
        {
            MySqlConnectionStringBuilder settings = new MySqlConnectionStringBuilder();

            // An unset variable yields null, so the server argument is used.
            settings.Server = Environment.GetEnvironmentVariable("ER_DB_SERVER") ?? server;
            settings.Port = Convert.ToUInt32(port);
            settings.UserID = user;
            settings.Password = password;
            settings.Database = database;
            connection = new MySqlConnection(settings.ConnectionString);
            connection.Open();
        }

        public void Query(string fields, string table, string where, string extra)
        {
            // The four parts are joined with spaces: Query("a", "t", "id = 1", "LIMIT 1") runs
            // SELECT a FROM t WHERE id = 1 LIMIT 1.
            MySqlDataAdapter adapter = new MySqlDataAdapter("SELECT " + fields + " FROM " + table + " WHERE " + where + " " + extra, connection);

            rows = new DataTable();
            adapter.Fill(rows);
            // Fill opens a closed connection itself and restores its state, so later queries still
            // work after this Close.
            connection.Close();
        }

        public int RowCount
        {
            get { return rows.Rows.Count; }
        }

        public string GetValue(int row, int column)
        {
            // DBNull cells come back as an empty string.
            return Convert.ToString(rows.Rows[row][column]);
        }
    }
}
