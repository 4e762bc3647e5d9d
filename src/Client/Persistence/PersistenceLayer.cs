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
        JObject read (String scope);

        void write (String scope, JObject js);
    }
}
