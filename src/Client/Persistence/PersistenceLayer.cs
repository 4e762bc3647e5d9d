using System;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client.Persistence
{
    public partial interface PersistenceLayer
    {
        /// <summary>
        /// Scope selects the stored record; the layer only needs to read and write JObjects per
        /// scope.
        /// </summary>
        /// <remarks>"config" is the configuration part, any other the data part.</remarks>
        JObject read (String scope)
        {
            return scope == "config" ? config() : data();
        }

        /// <remarks>Writes the part named by scope, as read does.</remarks>
        void write (String scope, JObject js)
        {
            if (scope == "config")
                updateConfig(js);
            else
                updateData(js);
        }
    }
}
