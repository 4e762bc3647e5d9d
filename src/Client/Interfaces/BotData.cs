/*
 * Declares a sectioned store of bot data, addressed by section and field name, whose whole
 * contents can also be read as one JSON object.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client.Interfaces
{
	public interface BotData
	{
		JObject data();

		void addField(String section, String field, String val);
		String getField(String section, String field);
		void addToField(String section, String field, int val);
		void addRow(String section, String[] fields);
		void remove(String section);
	}
}
