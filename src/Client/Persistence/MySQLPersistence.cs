using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;

namespace QuaneLin.Client.Persistence
{
    /// <summary>
    /// DB layer to store record in MySQL database.
    /// </summary>
    public class MySQLPersistence : PersistenceLayer
    {
        /// <summary>
        /// The statements below use the literal table name, so renaming it here alone changes
        /// nothing.
        /// </summary>
        private const string TABLE_NAME = "botdata"; // table name constant
        // constant select statement
        private const string SEL_CONFIG_STMT = @"SELECT config FROM botdata WHERE email=@email"; // select statement with parameter
        private const string SEL_DATA_STMT = "SELECT data FROM botdata WHERE email=@email"; // select statement with parameter
        /// <summary>
        /// Creates the bot's row with "{}" in both columns, so later reads always parse as JSON
        /// objects.
        /// </summary>
        private const string CREATE_STMT = "INSERT INTO botdata (email, config, data) VALUES (@email,@config,@data)"; // insert statement with parameters
        private const string UPDATE_CONFIG_STMT = "UPDATE botdata SET config=@config WHERE email=@email"; // update statement with parameters
        private const string UPDATE_DATA_STMT = "UPDATE botdata SET data=@data WHERE email=@email"; // update statement with parameters
        /// <summary>
        /// The email is the primary key, so each bot has at most one row, and a second insert for
        /// the same email fails.
        /// </summary>
        private const string TABLE_CREATE = "CREATE TABLE IF NOT EXISTS botdata (" +
            "email VARCHAR(255) NOT NULL, " +
            "config MEDIUMTEXT," +
            "data  MEDIUMTEXT, " +
            "PRIMARY KEY (`email`));"; // SQL to create the table
        private bool userCreated; // variable denoting whether user already created
        private string botEmail; // variable denoting the bot's email
        /// <summary>
        /// All commands below come from this factory's connection; no command here disposes it.
        /// </summary>
        private ConnectionFactory confact; // to store the connections to the DB
        private TableCreator tables; // to create the table in the DB

        /// <summary>
        /// constructor to load the data
        /// </summary>
        /// <param name="confact">a connection factory to the DB</param>
        /// <param name="botemail">email of the bot</param>
        public MySQLPersistence(ConnectionFactory confact, string botemail)
        {
            this.botEmail = botemail;
            this.confact = confact;
            // The table is created on first use, not here, so constructing this class needs no
            // database access.
            tables = new TableCreator(confact, TABLE_CREATE);
        }

        /// <summary>
        /// a helper function to ensure whether the bot is availabe in the db.
        /// This member function creates the record for the bot if it is not already there.
        /// </summary>
        public void ensureBot()
        {

            // Skips the database round trip when the flag is set; it is checked here and set
            // nowhere in this class, so each call queries again.
            if (userCreated)
                return;
            try
            {
                // Makes sure the table exists before the existence check, since selecting from a
                // missing table would throw.
                tables.ensureTable(); // first ensures that table exists
                MySqlCommand cmd = confact.getConnection().CreateCommand(); // then creates a statement
                cmd.CommandText = SEL_CONFIG_STMT; // selects the email from the table
                cmd.Parameters.AddWithValue("@email", botEmail);
                bool exists;
                // Only the presence of a row matters, so the reader is closed right after HasRows,
                // before a second command runs on the same connection.
                using (MySqlDataReader rdr = cmd.ExecuteReader())
                    exists = rdr.HasRows;
                if (!exists) // if no row is returned, then no record is there; requires to create a new one
                {
                    cmd = confact.getConnection().CreateCommand(); // creates a statement
                    cmd.CommandText = CREATE_STMT; // inserts a row in the table with the bot email; config and data are initialized with empty JSON
                    cmd.Parameters.AddWithValue("@email", botEmail);
                    // The empty-object defaults match the file layer's starting state.
                    cmd.Parameters.AddWithValue("@config", "{}");
                    cmd.Parameters.AddWithValue("@data", "{}");
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // Failures are only printed, so callers continue and the following query may also
                // fail or find no row.
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Returns the record configuration part
        /// </summary>
        /// <returns>Returns an object that represents the configuration</returns>
        public JObject config()
        {
            try
            {
                ensureBot(); // ensure that bot record is there in DB
                MySqlCommand cmd = confact.getConnection().CreateCommand(); // creates a statement
                cmd.CommandText = SEL_CONFIG_STMT; // simply select the record containing its email
                cmd.Parameters.AddWithValue("@email", botEmail);
                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    // Reads the first matching row only; the primary key allows no more than one.
                    if (rdr.Read())
                        return JObject.Parse(rdr.GetString(0)); // if rows are there, then simply return the data in the configuration column
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
            // A missing row yields an empty object; a database error is passed on.
            return new JObject();
        }

        /// <summary>
        /// Returns the data part of the record
        /// </summary>
        /// <returns>Returns the data part</returns>
        public JObject data()
        {
            try
            {
                ensureBot(); // ensure that bot record is there in DB
                MySqlCommand cmd = confact.getConnection().CreateCommand(); // creates a statement
                cmd.CommandText = SEL_DATA_STMT; // simply select the record containing its email
                cmd.Parameters.AddWithValue("@email", botEmail);
                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                        return JObject.Parse(rdr.GetString(0)); // if rows are there, then simply return the data in the data column
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
            // A missing row yields an empty object; a database error is passed on.
            return new JObject();
        }

        /// <summary>
        /// Updates the configuration part of the record.
        /// This overrides the existing one
        /// </summary>
        /// <param name="newConfig">This configuration would override the existing one</param>
        public void updateConfig(JObject newConfig)
        {
            try
            {
                ensureBot(); // ensures that record is there for the bot
                MySqlCommand cmd = confact.getConnection().CreateCommand(); // creates a statement
                cmd.CommandText = UPDATE_CONFIG_STMT; // updates the value in the record
                // Stored as indented JSON text, which config() parses back without trouble.
                cmd.Parameters.AddWithValue("@config", newConfig.ToString());
                cmd.Parameters.AddWithValue("@email", botEmail);
                // Updates only an existing row; ensureBot() runs first so the row is normally
                // there.
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Errors are printed and passed on, so a failed save is not taken for a saved one.
                Console.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Updates the data part of the record.
        /// This overrides the existing data.
        /// </summary>
        /// <param name="newData">Availability of this data is completely responsibility of the chatbot</param>
        public void updateData(JObject newData)
        {
            try
            {
                ensureBot(); // ensures that record is there for the bot
                MySqlCommand cmd = confact.getConnection().CreateCommand(); // creates a statement
                cmd.CommandText = UPDATE_DATA_STMT; // updates the value in the record
                // Replaces the whole data column; callers pass the full object, not a change.
                cmd.Parameters.AddWithValue("@data", newData.ToString());
                cmd.Parameters.AddWithValue("@email", botEmail);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Errors are printed and passed on, so a failed save is not taken for a saved one.
                Console.WriteLine(e.Message);
                throw;
            }
        }
    }
}
