/*
 * Builds a small table as a JSON array of string rows and logs a bot in from a config file. It
 * then creates a room with one member and posts the table there as a report with a title, headers
 * and a summary.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using QuaneLin.Client;
using QuaneLin.Client.Interfaces;

namespace QuaneLin.Client.Demo
{
	public class ReportPostingDemo
	{
		public static readonly String bot = "client.bot@mail.example";
		public static readonly String password = "<password>";
		public static readonly String destUser = "user1@chat.example";

		/// <summary>
		/// Each row becomes a nested JArray of its cells in order, so rows ends up with one inner
		/// array per row.
		/// </summary>
		private static void addRow(String[] rowToAdd, JArray rows){
			JArray rowObj = new JArray ();
			foreach (String cell in rowToAdd) {
				rowObj.Add (cell);
			}
			rows.Add (rowObj);
		}


		public static void Main(String[] args){
			String[] headers = {"Item", "Color", "Quantity"};
			String[] row1 = {"Item1", "Red", "400"};
			String[] row2 = {"Item2", "Green", "200"};
			JArray jrows = new JArray ();
			addRow (row1, jrows);
			addRow (row2, jrows);


			TorvenorAPI api = TorvenorAPIImpl.fromFile ("config.json")
				.setEmail (bot)
				.setPassword (password);

			// The summary total of 600 is the sum of the two quantities, 400 + 200, set by hand.
			api.perform (api.context ().create ().add (destUser).post (new ReportChatlet ()
				.setTitle ("Demo report")
				.setHeaders (headers)
				.setDetails (jrows)
				.setSummary ("summitem1", "Total Quantity", "600")));
		}
	}
}
