/*
 * Builds one form field as a JSON object whose type is set at construction; the setters overwrite
 * their key and return this for chaining.
 */
using System;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	public class FieldImpl:Field
	{
		private JObject data = new JObject();  

		public FieldImpl(String type){
			data ["type"] = type;
		}

		/// <summary>
		/// Returns a reparsed copy, so FormImpl can read or reuse it without changing the field.
		/// </summary>
		public JObject getFormDefn(){
			return JObject.Parse (data.ToString());
		}

		public Field name (String name)
		{
			data["name"] = name;
			return this;
		}

		public Field label (String label)
		{
			data["label"] = label;
			return this;
		}

		public Field value (String value)
		{
			data["value"] = value;
			return this;
		}

		/// <summary>
		/// The validators array is created on first use, and each call appends a regex and errmsg
		/// pair; addOption does the same with val entries under options.
		/// </summary>
		public Field addRegexValidation (String regex, String errmsg)
		{
			if (data ["validators"] == null) {
				data.Add ("validators", new JArray ());
			}

			JObject obj = new JObject ();
			obj.Add ("regex", regex);
			obj.Add ("errmsg", errmsg);

			((JArray)data["validators"]).Add(obj);

			return this;
		}

		public Field addOption (String option)
		{
			if (data ["options"] == null) {
				data.Add ("options", new JArray ());
			}

			JObject obj = new JObject ();
			obj.Add ("val", option);

			((JArray)data["options"]).Add(obj);

			return this;
		}
	}
}
