using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client.Persistence
{
	public interface PersistenceLayer
	{
		JObject config();
		JObject data();

		void updateConfig(JObject newConfig);
		void updateData(JObject data);
	}
}
