using MySql.Data.MySqlClient;
using System;

namespace QuaneLin.Client.Persistence
{
    /// <summary>
    /// Simple connection factory class that implements a connection factory
    /// </summary>
    public class SimpleConnectionFactory : ConnectionFactory
    {
        private string mysqlip; // host name/ip address to MySQL
        private string mysqldb; // database name in the MySQL server
        private string mysqlpass; // password of the user
        private string mysqluser; // username of the user
        private MySqlConnection con; // connection object
        /// <summary>
        /// Stored in DateTime ticks of 100 ns each; -1 means no connection has been opened yet.
        /// </summary>
        private long prevTrTs = -1; // variable storing when the last DB access event happened

        /// <summary>
        /// constructor to initialise the IP, DB name, user name and password
        /// </summary>
        /// <param name="host">host name (to connect to a particular host machine) or IP address</param>
        /// <param name="db">database name</param>
        /// <param name="user">username</param>
        /// <param name="pass">password</param>
        public SimpleConnectionFactory(string host, string db, string user, string pass)
        {
            this.mysqlip = host;
            this.mysqldb = db;
            this.mysqluser = user;
            this.mysqlpass = pass;
        }

        /// <summary>
        /// Returns a MySQL connection
        /// </summary>
        /// <returns>Returns the connection</returns>
        public MySqlConnection getConnection()
        {
            try
            {
                long curTs = DateTime.Now.Ticks; // takes the current timestamp
                // 1000 ticks is 0.1 ms, so this shortcut only applies to calls made almost at once
                // after an open.
                if ((curTs - prevTrTs) < 1000)
                    return con; // if the last connection was opened less than 1000 ticks before then use the same connection
                // An open connection is reused, so every caller shares this single instance.
                if (con != null && (con.State == System.Data.ConnectionState.Open) && (con.State != System.Data.ConnectionState.Broken))
                    return con; // if the last connection is still open and not broken then it can be reused
                // Values are joined into the connection string as given, so a ';' inside any of
                // them would split that key.
                con = new MySqlConnection("server=" + this.mysqlip + ";" +
                "uid=" + this.mysqluser + ";" +
                "pwd=" + this.mysqlpass + ";" +
                "database=" + this.mysqldb + ";"); // create a new connection
                con.Open(); // open connection
                // The timestamp is only updated after Open succeeds; a failed open leaves the
                // previous value.
                prevTrTs = curTs; // update the previous connection timestamp
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // On failure this returns the new connection that is not open, or null if the
            // connection was never created, so callers' CreateCommand or Execute calls will throw.
            return con;
        }
    }

    /// <summary>
    /// A class to create the table.
    /// </summary>
    public class TableCreator
    {
        private bool tableCreated; // variable denoting whether table is created or not
        private string TABLE_CREATE; // SQL to create the table
        private ConnectionFactory confact; // connection to the DB

        /// <summary>
        /// constructor to load the data
        /// </summary>
        /// <param name="confact">connection factory to DB</param>
        /// <param name="TABLE_CREATE">SQL to create the table</param>
        public TableCreator(ConnectionFactory confact, string TABLE_CREATE)
        {
            this.confact = confact;
            this.TABLE_CREATE = TABLE_CREATE;
        }

        /// <summary>
        /// Function to ensure whether the tables are created in the DB.
        /// <para>Creates the table if not already available.</para>
        /// </summary>
        public void ensureTable()
        {
            try
            {
                if (!tableCreated)
                {
                    MySqlCommand cmd = confact.getConnection().CreateCommand(); // creates a command 
                    cmd.CommandText = TABLE_CREATE; // creates a statement with the said SQL
                    // The SQL is run as given; it is expected to be idempotent, such as CREATE
                    // TABLE IF NOT EXISTS.
                    cmd.ExecuteNonQuery(); // executes the command
                    // Set only once the statement has run, so a failed create is tried again.
                    tableCreated = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
