/*
 * Fluent builder for one form field: name, value, label, options and regex checks with error
 * messages, rendered to JSON.
 */
using System;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client.Interfaces
{

	public interface Field
	{
		Field name(String name);
		Field value(String value);
		Field addRegexValidation(String regex, String errmsg);
		Field addOption(String option);
		Field label (String label);
		
		JObject getFormDefn();
	}
}
