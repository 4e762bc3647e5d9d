using Newtonsoft.Json.Linq;

namespace QuaneLin.Client.Interfaces
{
	/// <summary>
	/// addField returns the form, so NocBot chains several fields in one expression.
	/// </summary>
	public interface Form
	{
		/* Invoked by client */
		Form addField(Field field);
		
		/* Invoked by chatlet */
		JObject getFormDefn();
		JObject getRespDefn();
		JObject getDetailDefn();
	}
}
