/*
 * Holds everything a handler can ask about one incoming message: room id, raw message text,
 * sender, form aliases and flowlet, filled in by onMsg. Room, chatlet and reply accessors build
 * objects from those stored values. Lookups not tied to the message (rooms by id, new rooms,
 * chatlets by id or alias, new flowlets) forward to the base context. The reply is decoded from
 * the message JSON on first request and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaneLin.Server.Interfaces;
using QuaneLin.Server;

using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Attributes;

namespace QuaneLin.Client {
    public class ContextImpl : Context {

        private String roomid;
        private String useremail;
        /// <summary>
        /// Raw message text; currentChatlet wraps it and buildReply parses it as JSON, so a
        /// non-JSON text yields a null reply.
        /// </summary>
        private String msg;
        private ChatEvent _event;
        /// <summary>
        /// Root context; lookups not tied to this message go there.
        /// </summary>
        private Context _base;
        private Reply reply;
        private Sender sender;
        private String[] aliases;
        private Flowlet flowlet;

        public ContextImpl(String sender,
            String roomid,
            String useremail,
            String msg,
            ChatEvent evt,
            String[] aliases,
            Context b,
            Flowlet f){

            this.roomid = roomid;
            this.useremail = useremail;
            this.msg = msg;
            this._event = evt;
            this._base = b;
            this.aliases = aliases;
            this.flowlet = f;

            // Created before parsing so currentSender never returns null. When the sender string
            // is not JSON the exception is printed and the Sender keeps no values, while the other
            // fields are already set.
            this.sender = new Sender();
            try {
                JObject j = JObject.Parse(sender);
                if (j["name"] != null)
                {
                    this.sender.setName((j["name"]).ToString());
                }
                if (j["email"] != null)
                {
                    this.sender.setEmail((j["email"]).ToString());
                }
                if (j["userId"] != null)
                {
                    this.sender.setUserId((j["userId"]).ToString());
                }
                if (j["imageUrl"] != null)
                {
                    this.sender.setImageUrl((j["imageUrl"]).ToString());
                }
            }
            catch(Exception e) {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Collects the names of all non-label fields, in order, from the form JSON stored as a
        /// string under "formjson" in each property of the action. buildReply pairs these names by
        /// position with the response values, so labels must be left out for the positions to
        /// match.
        /// </summary>
        private String[] extractKeys (JObject action){
            List<String> lst = new List<string>();
            foreach (KeyValuePair<String,JToken> kp in action) {
                JObject fj = (JObject.Parse((kp.Value)["formjson"].ToString()));
                JArray fields = (JArray) (fj)["fields"];
                for (int i=0;i<fields.Count();i++) {
                    JObject f = (JObject) fields[i];
                    if (!(f["type"]).ToString().Equals("label")) {
                        lst.Add((f["name"]).ToString());
                    }
                }
            }
            return lst.ToArray();
        }

        private Reply buildReply ()
        {
            try
            {
                JObject js = JObject.Parse(msg);
                // A primary chatlet whose latest action is a reply is decoded into one flat
                // object; only the first response and the first action are read.
                if ((js["type"]).ToString().Equals("primary") && (js["latestAction"]).ToString().Equals("reply"))
                {
                    JObject resp = (JObject)js["details"]["detitem"]["resps"][0];
                    JObject action = (JObject)(js["actions"]["actitem"][0]);
                    // extract key names
                    String[] keys = extractKeys(action);
                    // extract values from resp and zip.
                    JArray vals = (JArray)(resp["values"]);
                    JObject reply = new JObject();
                    reply.Add("formid", js["formid"]);
                    reply.Add("sender", resp["user"]["userid"]);
                    reply.Add("senderEmail", resp["user"]["useremail"]);
                    reply.Add("senderName", resp["user"]["username"]);
                    reply.Add("timestamp", resp["timestamp"]);
                    reply.Add("actionreplace", js["actionreplace"]);
                    // Pairs values with keys by index: a label followed by inputs name and age,
                    // with values ["Ann", "30"], gives name=Ann and age=30. The indexer
                    // overwrites, so a field named like a header key such as sender replaces it.
                    // More values than keys throws, and the catch returns null.
                    for(int i=0;i<vals.Count;i++)
                    {
                        reply[keys[i]] = vals[i];
                    }
                    return new ReplyImpl(reply);
                } else if ((js["type"]).ToString().Equals("locform"))
                {
                    // build reply accordingly
                    String num = "resp" + (js["numresp"]).ToString();
                    // numresp selects the response, e.g. numresp 3 reads mresps.resp3; its tick
                    // becomes the reply timestamp.
                    JObject response = (JObject)(js["mresps"][num]);
                    JObject reply = new JObject();
                    reply.Add("formid", js["formid"]);
                    reply.Add("sender", response["userid"]);
                    reply.Add("senderEmail", response["useremail"]);
                    reply.Add("senderName", response["username"]);
                    reply.Add("timestamp", response["tick"]);
                    reply.Add("location", response["location"]);
                    reply.Add("locname", response["locname"]);
                    reply.Add("lat", response["lat"]);
                    reply.Add("lng", response["lng"]);
                    reply.Add("provider", response["provider"]);
                    reply.Add("accuracy", response["accuracy"]);
                    return new ReplyImpl(reply);
                }
                // Any other type is wrapped whole.
                return new ReplyImpl(js);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Parse errors and missing paths end here; currentReply does not cache the null,
                // so the next call decodes again.
                return null;
            }
        }

        public Room p2p(string email)
        {
            return _base.p2p(email);
        }

        public Room byId(string id)
        {
            return _base.byId(id);
        }

        public Room create()
        {
            return _base.create();
        }

        public Chatlet chatletById(string id)
        {
            return _base.chatletById(id);
        }

        public Chatlet raw(string message)
        {
            return _base.raw(message);
        }



        public Flowlet createFlowlet()
        {
            return _base.createFlowlet();
        }
        #region implemented abstract members of Context

        public Chatlet[] chatletByAlias(string alias)
        {
            return _base.chatletByAlias(alias);
        }
        #endregion

        #region implemented abstract members of Context
        public Room currentRoom()
        {
            // Each call builds a new RoomImpl for the message's room id.
            return new RoomImpl (roomid);
        }

        public Chatlet currentChatlet()
        {          
            return new IncomingChatlet (msg);
        }

        /// <summary>
        /// Decoded once and reused, so handlers may call currentReply repeatedly, as the demo does
        /// for each field.
        /// </summary>
        public Reply currentReply()
        {
            if (reply == null)
            {
                reply = buildReply();
            }
            return reply;
        }

        public ChatEvent currentEvent()
        {
            return _event;
        }

        public Flowlet currentFlowlet() {
            return flowlet;
        }

        public String[] currentKeywordParams() {
            return null;
        }

        public String[] currentChatletAlias() {
            return aliases;
        }

        public String currentRoomAlias() {
            return null;
        }

        public Chatlet chatletByRef(string refr) {
            return null;
        }

        #endregion

        #region implemented abstract members of Context
        public Room[] relatedRooms(string relation)
        {
            return null;
        }


        public IEnumerable<TorvenorAPI> recursiveIterate(string relation)
        {
            return null;
        }

        public string currentSenderId()
        {
            return sender.getUserId();
        }

        public Sender currentSender()
        {
            return sender;
        }

        #endregion
    }

}
