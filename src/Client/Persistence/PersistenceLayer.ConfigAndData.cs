/*
 * Reads and replaces the stored configuration and data, each kept as one JSON object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client.Persistence
{
	public partial interface PersistenceLayer
	{
		JObject config();
		JObject data();

		void updateConfig(JObject newConfig);
		void updateData(JObject data);
	}
}
