using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneLin.Client.Interfaces;

namespace QuaneLin.Client.Persistence
{
    /// <summary>
    /// A helper class to fetch data and api out of persistence layer
    /// </summary>
    public class TorvenorRecord : UserData, BotData
    {
        public const string KEY_EMAIL = "email"; // the account id 
        public const string KEY_PASSWORD = "password"; // the account password 
        public const string KEY_TOKEN = "token"; // the access token 
        public const string KEY_LAST_MSG_TIMESTAMP = "lastMsgTimestamp"; // the last message timestamp 
        public const string KEY_USERID = "userId"; // the user id of the bot
        public const string KEY_LAST_FORM_ID = "lastformid"; // the last form id  
        public const string KEY_LAST_MSG_ID = "lastmsgid"; // the last message id
        public const string KEY_ALIASES = "aliases"; // the alias keyword (replying chatlets)
        public const string KEY_FLOWLETS = "flowlets"; // the flowlet storage
        public const string KEY_FLOWLET_FORM_MAP = "flowletFormMap"; // flowlet and form mapping
        public const string KEY_FLOWLET_ROOM_MAP = "flowletRoomMap"; // flowlet and room mapping
        /// <summary>
        /// Every update below is read, change, then write back the whole config or data object, so
        /// two writers at once can lose each other's changes.
        /// </summary>
        private PersistenceLayer _data; // denotes the persistence layer from which the records are to be retrieved

        /// <summary>
        /// constructor to load the data
        /// </summary>
        /// <param name="data">persistence layer containing the records</param>
        public TorvenorRecord(PersistenceLayer data)
        {
            _data = data;
        }

        /// <summary>
        /// private helper method to extract any value from the configuration part of the record
        /// </summary>
        /// <param name="key">the key whose value is to be found</param>
        /// <returns>returns the value</returns>
        private string getConfigParam(string key)
        {
            // A missing key yields null; a present key, even a JSON null, is returned as its
            // string text.
            if (_data.config()[key] == null)
                return null;
            return _data.config().GetValue(key).ToString();
        }

        /// <summary>
        /// private helper method to extract the values of an alias from the configuration part of the record
        /// </summary>
        /// <param name="aliasname">the alias whose values are to be found</param>
        /// <returns>returns the value</returns>
        private JArray getConfigAlias(string aliasname)
        {
            // Config is read twice here; the alias entry must be a JSON object and each alias
            // value a JSON array, or the casts throw.
            if (_data.config()[KEY_ALIASES] == null)
                return null;
            JObject aliases = (JObject)_data.config().GetValue(KEY_ALIASES);
            if (aliases == null || aliasname == null)
                return null;
            if (aliases[aliasname] == null)
                return null;
            return (JArray)aliases.GetValue(aliasname);
        }

        /// <summary>
        /// public api to get the email
        /// </summary>
        /// <returns>returns the value</returns>
        public string getEmail()
        {
            return getConfigParam(KEY_EMAIL);
        }

        /// <summary>
        /// public api to get the password
        /// </summary>
        /// <returns>returns the value</returns>
        public string getPassword()
        {
            return getConfigParam(KEY_PASSWORD);
        }

        /// <summary>
        /// public api to get the token
        /// </summary>
        /// <returns>returns the value</returns>
        public string getToken()
        {
            return getConfigParam(KEY_TOKEN);
        }

        /// <summary>
        /// public api to get the value against any alias
        /// </summary>
        /// <param name="key">the alias keyword</param>
        /// <returns>returns the value.</returns>
        public string[] getAlias(string key)
        {
            // An unknown alias or a missing alias section yields an empty array, never null.
            JArray a = getConfigAlias(key);
            if (a == null)
                return new string[] { };
            // Each element is turned into its string text, so numbers in the array come back as
            // digits.
            string[] values = new string[(a.ToArray()).Length];
            for (int i = 0; i < values.Length; i++)
                values[i] = a.ToArray().GetValue(i).ToString();
            return values;
        }

        /// <summary>
        /// public api to get the last message id which chatbot has received
        /// </summary>
        /// <returns>returns the value</returns>
        public string getLastMsgId()
        {
            return getConfigParam(KEY_LAST_MSG_ID);
        }

        /// <summary>
        /// public api to get the last message timestamp which chatbot has received
        /// </summary>
        /// <returns>returns the value</returns>
        public string getLastMsgTimestamp()
        {
            return getConfigParam(KEY_LAST_MSG_TIMESTAMP);
        }

        /// <summary>
        /// public api to get the user id of the bot
        /// </summary>
        /// <returns>returns the value</returns>
        public string getUserId()
        {
            return getConfigParam(KEY_USERID);
        }

        /// <summary>
        /// public api to update the email
        /// </summary>
        /// <param name="email">the email string</param>
        public void updateEmail(string email)
        {
            JObject config = _data.config();
            config[KEY_EMAIL] = email;
            _data.updateConfig(config);
        }

        /// <summary>
        /// public api to update the password
        /// </summary>
        /// <param name="password">the password string</param>
        public void updatePassword(string password)
        {
            JObject config = _data.config();
            config[KEY_PASSWORD] = password;
            _data.updateConfig(config);
        }

        /// <summary>
        /// public api to update the user id of the bot
        /// </summary>
        /// <param name="userId">the user id string</param>
        public void updateUserId(string userId)
        {
            JObject config = _data.config();
            config[KEY_USERID] = userId;
            _data.updateConfig(config);
        }

        /// <summary>
        /// public api to update the token
        /// </summary>
        /// <param name="token">the token string</param>
        public void updateToken(string token)
        {
            JObject config = _data.config();
            config[KEY_TOKEN] = token;
            _data.updateConfig(config);
        }

        /// <summary>
        /// public method to update the alias mapped to any value(s)
        /// </summary>
        /// <param name="key">the alias keyword</param>
        /// <param name="value">the value to be added to the values of the 'key'</param>
        public void updateAlias(string key, string value)
        {
            // The alias section maps an alias name to an array of values, for example
            // {"poll":["f1","f2"]}.
            JObject config = _data.config();
            JObject aliases = new JObject();
            // The section is parsed again into a new object, so the changes below must be written
            // back at the end.
            if (config[KEY_ALIASES] != null)
                aliases = JObject.Parse(config[KEY_ALIASES].ToString());
            else
                config[KEY_ALIASES] = aliases;
            if (aliases[key] == null)
                aliases.Add(key, new JArray());
            JArray values = (JArray)aliases.GetValue(key);
            // A value already in the list ends the call without saving, so repeat registrations
            // add no duplicates.
            for (int j = 0; j < values.ToArray().Length; j++)
                if (values.ToArray().GetValue(j).ToString().Equals(value))
                    return;
            values.Add(value);
            // Puts the rebuilt section back, since it is a separate copy of the original.
            config[KEY_ALIASES] = aliases;
            _data.updateConfig(config);
        }

        /// <summary>
        /// public method to update the last message id
        /// </summary>
        /// <param name="msgid"></param>
        public void updateLastMsgId(string msgid)
        {
            JObject config = _data.config();
            config[KEY_LAST_MSG_ID] = msgid;
            _data.updateConfig(config);
        }

        /// <summary>
        /// public method to update the last message timestamp
        /// </summary>
        /// <param name="lastMsgTimestamp"></param>
        public void updateLastMsgTimestamp(string lastMsgTimestamp)
        {
            // Stores the timestamp only when it is greater than the stored one, so it never moves
            // backwards.
            JObject config = _data.config();
            try
            {
                if (config[KEY_LAST_MSG_TIMESTAMP] != null)
                {
                    // If the stored value is not a whole number, the outer catch runs.
                    long oldTimestamp = Convert.ToInt64(config.GetValue(KEY_LAST_MSG_TIMESTAMP).ToString()); // old message timestamp
                    try
                    {
                        // A new value that is not a whole number is printed and ignored, leaving
                        // the stored value as it was.
                        long newTimestamp = Convert.ToInt64(lastMsgTimestamp); // new (latest) message timestamp
                        // Compared as numbers, not text, so "100" is greater than "99".
                        if (newTimestamp > oldTimestamp)
                        {
                            config[KEY_LAST_MSG_TIMESTAMP] = lastMsgTimestamp;
                            _data.updateConfig(config);
                        }
                    }
                    catch (Exception f)
                    {
                        Console.WriteLine(f.Message);
                    }
                }
                else
                {
                    // When there is no stored timestamp, this one is stored.
                    config.Add(KEY_LAST_MSG_TIMESTAMP, lastMsgTimestamp);
                    _data.updateConfig(config);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// public method to get the user data
        /// </summary>
        /// <returns>returns the data part of the record</returns>
        public JObject data()
        {
            return _data.data();
        }

        /// <summary>
        /// public method to add a number to a value
        /// </summary>
        /// <param name="field">the field key whose value needs to be incremented</param>
        /// <param name="val">a number which needs to be added to the value. Only Integer numbers are allowed for now.</param>
        public void addToField(string section, string field, int val)
        {
            // Data holds sections, each an object of fields, for example {"votes":{"yes":3}}.
            JObject data = this.data();
            JObject sectionObj = new JObject();
            if (data[section] == null)
                data.Add(section, sectionObj);
            else
                sectionObj = (JObject)data.GetValue(section);
            // A missing field starts at 0, so the first call stores just val.
            if (sectionObj[field] == null)
                sectionObj.Add(field, 0);
            try
            {
                // A value that does not convert to int is printed and reset to 0 before adding.
                Convert.ToInt32(sectionObj.GetValue(field).ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                sectionObj[field] = 0;
            }
            // For example, a stored 3 with val 2 becomes 5; the sum follows int overflow rules.
            sectionObj[field] = Convert.ToInt32(sectionObj.GetValue(field).ToString()) + val;
            _data.updateData(data);
        }

        /// <summary>
        /// public method to add a row in table
        /// </summary>
        /// <param name="section">the section name inside which the table resides</param>
        /// <param name="fields">list of row content</param>
        public void addRow(string section, string[] fields)
        {
            // The section is created if missing; an existing section must be a JSON object, or the
            // cast throws.
            JObject data = this.data();
            JObject sectionObj = new JObject();
            if (data[section] == null)
                data.Add(section, sectionObj);
            else
                sectionObj = (JObject)data.GetValue(section);
            if (sectionObj["table"] == null)
                sectionObj.Add("table", new JArray());
            JArray row = new JArray();
            // The row's cells are stored as strings in the order given; a null fields array
            // throws.
            foreach (string f in fields)
                row.Add(f);
            ((JArray)sectionObj["table"]).Add(row);
            _data.updateData(data);
        }

        /// <summary>
        /// public method to remove a section
        /// </summary>
        /// <param name="section">the section name which needs to be removed</param>
        public void remove(string section)
        {
            JObject data = this.data();
            // Removing a missing section still rewrites the data unchanged.
            if (data[section] != null)
                data.Remove(section);
            _data.updateData(data);
        }

        /// <summary>
        /// public api to get the list formids created against a particular alias and passed as replyto parameter
        /// </summary>
        /// <param name="alias">the alias mapped</param>
        /// <returns>returns an array of formids</returns>
        public string[] formidsByAlias(string alias)
        {
            // This finds the aliases whose value lists contain the given value, so it reverses the
            // map in updateAlias.
            JObject config = _data.config();
            if (config[KEY_ALIASES] == null)
                return new string[] { }; // no reply api found
            JObject obj = JObject.Parse(config.GetValue(KEY_ALIASES).ToString()); // gets the alias object
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, JToken> key in obj) // iterates through each alias
            {
                // Each alias value must be a JSON array, or the cast throws.
                JArray values = (JArray)key.Value; // gets the mapping
                for (int j = 0; j < values.ToArray().Length; j++)
                {
                    Console.WriteLine(values[j].ToString());
                    if (values[j].ToString().Equals(alias))
                    {
                        keys.Add(key.Key); // add to the callback list
                        // Each alias is added at most once, even when the value appears in its
                        // list more than once.
                        break;
                    }
                }
            }
            return keys.ToArray();
        }

        /// <summary>
        /// public api to add a field with some content.
        /// </summary>
        /// <param name="section">section name where the field is to be stored. The section is automatically created.</param>
        /// <param name="field">field where the data/content is to be stored</param>
        /// <param name="val">the data to replace this field</param>
        public void addField(string section, string field, string val)
        {
            // A null field makes the call do nothing and save nothing.
            if (field == null)
                return;
            JObject data = this.data();
            if (data[section] == null)
                data.Add(section, new JObject());
            // The field is set within its section, whose other fields stay; a null value is
            // stored as "".
            data[section][field] = val ?? "";
            _data.updateData(data);
        }

        /// <summary>
        /// public api to get some data/content stored against a section and a field.
        /// </summary>
        /// <param name="section">section name where the field is to be stored. The section is automatically created.</param>
        /// <param name="field">field where the data/content is to be stored</param>
        /// <returns>the data/content stored against that section and field</returns>
        public string getField(string section, string field)
        {
            // A null section or field yields null rather than throwing.
            if (field == null || section == null)
                return null;
            JObject data = this.data();
            // Both the section and the field must exist; a missing section or field yields null.
            if (data[section] == null || data.GetValue(section)[field] == null)
                return null;
            // Returns the field's string text, so a number comes back as its digits.
            return data.GetValue(section)[field].ToString();
        }

        /// <summary>
        /// public api to get the flowlet data
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string getFlowletData(string id)
        {
            JObject config = _data.config();
            // Flowlet entries are keyed by id in one config object; a missing id yields null.
            if (config[KEY_FLOWLETS] != null && config.GetValue(KEY_FLOWLETS)[id] != null)
                return config.GetValue(KEY_FLOWLETS)[id].ToString();
            return null;
        }

        /// <summary>
        /// public api to save the flowlet data of a bot
        /// </summary>
        /// <param name="id"></param>
        public void updateFlowletData(string id, string fdata)
        {
            JObject config = _data.config();
            if (config[KEY_FLOWLETS] == null)
                config.Add(KEY_FLOWLETS, new JObject());
            // Adds or replaces only this id, leaving other flowlet entries as they are.
            config[KEY_FLOWLETS][id] = fdata;
            _data.updateConfig(config);
        }

        /// <summary>
        /// public method to get the flowlet id from the mapping between form id and flowlet id 
        /// </summary>
        /// <param name="formid">the form id of which the flowlet id is requested</param>
        /// <returns>the flowlet id</returns>
        public string getFlowletForFormid(string formid)
        {
            JObject config = _data.config();
            // A missing map or an unknown form id yields null.
            if (config[KEY_FLOWLET_FORM_MAP] != null && config[KEY_FLOWLET_FORM_MAP][formid] != null)
                return config[KEY_FLOWLET_FORM_MAP][formid].ToString();
            return null;
        }

        /// <summary>
        /// public method to save the form id and flowlet id mapping
        /// </summary>
        /// <param name="formid">the form id of a particular flowlet id</param>
        /// <param name="flowletid">the flowlet id</param>
        public void updateFlowletFormidMapping(string formid, string flowletid)
        {
            JObject config = _data.config();
            if (config[KEY_FLOWLET_FORM_MAP] == null)
                config.Add(KEY_FLOWLET_FORM_MAP, new JObject());
            // A form id maps to one flowlet id; setting it again replaces the earlier mapping.
            config[KEY_FLOWLET_FORM_MAP][formid] = flowletid;
            _data.updateConfig(config);
        }

        /// <summary>
        /// public method to get the flowlet id from the mapping between room id and flowlet id 
        /// </summary>
        /// <param name="roomid">the room id of which the flowlet id is requested</param>
        /// <returns>the flowlet id</returns>
        public string getFlowletForRoom(string roomid)
        {
            JObject config = _data.config();
            // A missing map or an unknown room id yields null.
            if (config[KEY_FLOWLET_ROOM_MAP] != null && config[KEY_FLOWLET_ROOM_MAP][roomid] != null)
                return config[KEY_FLOWLET_ROOM_MAP][roomid].ToString();
            return null;
        }

        /// <summary>
        /// public method to save the room id and flowlet id mapping
        /// </summary>
        /// <param name="roomid">the room id of a particular flowlet id</param>
        /// <param name="flowletid">the flowlet id</param>
        public void updateFlowletRoomidMapping(string roomid, string flowletid)
        {
            JObject config = _data.config();
            if (config[KEY_FLOWLET_ROOM_MAP] == null)
                config[KEY_FLOWLET_ROOM_MAP] = new JObject();
            // A room id maps to one flowlet id; setting it again replaces the earlier mapping.
            config[KEY_FLOWLET_ROOM_MAP][roomid] = flowletid;
            _data.updateConfig(config);
        }
    }
}
