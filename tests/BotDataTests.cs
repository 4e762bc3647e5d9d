/*
 * Checks a TorvenorRecord built on a FileLayer over Person.tempFile(): fields within one section,
 * and rows appended to a named table.
 */
using System;
using Newtonsoft.Json.Linq;
using QuaneLin.Client.Persistence;
using Xunit;

namespace QuaneLin.Tests
{
	public class BotDataTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own record.
		/// </summary>
		private TorvenorRecord record = new TorvenorRecord (new FileLayer (Person.tempFile ()));

		[Fact]
		public void addFieldKeepsTheSectionsOtherFields ()
		{
			record.addField ("noc1", "roomA", "tl@x");
			record.addField ("noc1", "roomB", null);

			Assert.Equal ("tl@x", record.getField ("noc1", "roomA"));
			// A field added as null reads back as an empty string.
			Assert.Equal ("", record.getField ("noc1", "roomB"));
		}

		[Fact]
		public void addRowAppendsEachRowToTheTable ()
		{
			record.addRow ("sales", new[] { "a", "b" });
			record.addRow ("sales", new[] { "c", "d" });

			Assert.Equal (JArray.Parse ("[[\"a\",\"b\"],[\"c\",\"d\"]]"), record.data () ["sales"] ["table"]);
		}
	}
}
