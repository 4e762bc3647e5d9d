/*
 * Checks MySQLPersistence against a live MariaDB test database. A bot's record is written through
 * TorvenorAPIImpl and read back by a second, separate persistence object. Saves with a bad
 * password must throw, and a save that fails on a dead first connection must not stop the next
 * save from working. Each test gets its connections from connect.
 */
using System;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using QuaneLin.Client;
using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Persistence;
using Xunit;

namespace QuaneLin.Tests
{
	/// <summary>
	/// A bot's record on MariaDB: the database, user and password that .ci/run makes.
	/// </summary>
	public class MySQLPersistenceTests
	{
		private static SimpleConnectionFactory connect ()
		{
			return new SimpleConnectionFactory ("localhost", "quanelin_test", "quanelin", "quanelin-test");
		}

		[Fact]
		public void botRecordIsKeptInTheDatabase ()
		{
			ConnectionFactory db = connect ();
			// Dropping the table first means the reads below depend only on what this test writes.
			new MySqlCommand ("DROP TABLE IF EXISTS botdata", db.getConnection ()).ExecuteNonQuery ();
			String bot = Person.unique ("mysql.bot");
			TorvenorAPIImpl api = (TorvenorAPIImpl)TorvenorAPIImpl.withCustomPersistence (new MySQLPersistence (db, bot));
			api.setEmail (bot).setPassword ("pw");
			api.userData ().updateAlias ("form1", "persdet");
			api.data ().addField ("tickets", "1", "open");

			// A second MySQLPersistence on a new factory, keyed by the same bot email, shows the
			// values came from the database rather than from the first object's memory.
			PersistenceLayer again = new MySQLPersistence (connect (), bot);
			TorvenorRecord record = new TorvenorRecord (again);
			Assert.Equal (bot, record.getEmail ());
			Assert.Equal ("pw", record.getPassword ());
			Assert.Equal (new[] { "persdet" }, record.getAlias ("form1"));
			Assert.Equal ("open", record.getField ("tickets", "1"));

			// read takes a section name, and setEmail is expected to land in the config section.
			Assert.Equal (bot, (String)again.read ("config") ["email"]);
			again.write ("data", JObject.Parse ("{\"tickets\":{\"2\":\"closed\"}}"));
			Assert.Equal ("closed", (String)again.data () ["tickets"] ["2"]);
		}

		[Fact]
		public void failedSavesAreReported ()
		{
			MySQLPersistence wrongPassword = new MySQLPersistence (new SimpleConnectionFactory ("localhost", "quanelin_test", "quanelin", "wrong"), Person.unique ("mysql.bot"));
			// Both update methods must pass the connection failure on to the caller rather than
			// swallow it.
			Assert.ThrowsAny<Exception> (() => wrongPassword.updateConfig (JObject.Parse ("{\"a\":1}")));
			Assert.ThrowsAny<Exception> (() => wrongPassword.updateData (JObject.Parse ("{\"a\":1}")));
		}

		/// <summary>
		/// Hands out a connection that is not open on its first call, as when the database is briefly down.
		/// </summary>
		private class DownAtFirst : ConnectionFactory
		{
			private SimpleConnectionFactory db = connect ();
			private bool first = true;

			public MySqlConnection getConnection ()
			{
				// The first call returns a MySqlConnection with no connection string, so the first
				// command fails. Every later call returns a working connection.
				if (!first)
					return db.getConnection ();
				first = false;
				return new MySqlConnection ();
			}
		}

		[Fact]
		public void tableIsCreatedAfterAFailedFirstTry ()
		{
			new MySqlCommand ("DROP TABLE IF EXISTS botdata", connect ().getConnection ()).ExecuteNonQuery ();
			MySQLPersistence record = new MySQLPersistence (new DownAtFirst (), Person.unique ("mysql.bot"));
			// The second save must succeed even though the table was dropped and the first attempt
			// failed.
			Assert.ThrowsAny<Exception> (() => record.updateConfig (JObject.Parse ("{\"a\":1}")));
			record.updateConfig (JObject.Parse ("{\"a\":2}"));
			Assert.Equal (2, (int)record.config () ["a"]);
		}
	}
}
