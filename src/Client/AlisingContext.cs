/*
 * Wraps another Context and changes only chatletByAlias, which resolves an alias through the
 * stored user data instead of the wrapped context. Every other member forwards unchanged to the
 * wrapped context. TorvenorAPIImpl uses it, over NoContextImpl, as the context outside any
 * message, and onMsg hands it to each ContextImpl as the base for lookups.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Attributes;
using QuaneLin.Client;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
    public class AlisingContext : Context
    {
        /// <summary>
        /// Context that all members except chatletByAlias forward to.
        /// </summary>
        private Context _base;
        /// <summary>
        /// Record whose alias map perform fills when a chatlet tagged with alias() is sent.
        /// </summary>
        private UserData data;

        public AlisingContext(Context c, UserData u){
            _base = c;
            this.data = u;
        }

        /// <summary>
        /// Returns one IncomingChatlet per form id stored for the alias, each built from JSON
        /// holding only that formid. For example, alias "persdet" with two stored form ids gives
        /// two chatlets, in the order formidsByAlias returns them; no stored form ids gives an
        /// empty array when formidsByAlias returns an empty one.
        /// </summary>
        public Chatlet[] chatletByAlias(String alias){
            String[] formids = data.formidsByAlias(alias);
            Chatlet[] cs = new Chatlet[formids.Length];
            for(int i=0;i<cs.Count<Chatlet>();i++)
            {
                JObject js = new JObject();
                js.Add("formid",formids[i]);
                cs[i] = new IncomingChatlet(js.ToString());
            }
            return cs;
        }

        public Room currentRoom()
        {
            return _base.currentRoom();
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

        public Chatlet currentChatlet()
        {
            return _base.currentChatlet();
        }

        public Chatlet chatletById(string id)
        {
            return _base.chatletById(id);
        }

        public Chatlet raw(string message)
        {
            return _base.raw(message);
        }

        public Reply currentReply()
        {
            return _base.currentReply();
        }

        public ChatEvent currentEvent()
        {
            return _base.currentEvent();
        }

        public string[] currentKeywordParams()
        {
            return _base.currentKeywordParams();
        }

        public string[] currentChatletAlias()
        {
            return _base.currentChatletAlias();
        }

        public string currentRoomAlias()
        {
            return _base.currentRoomAlias();
        }

        public Chatlet chatletByRef(string refr)
        {
            return _base.chatletByRef(refr);
        }

        public Flowlet currentFlowlet()
        {
            return _base.currentFlowlet();
        }

        public Flowlet createFlowlet()
        {
            return _base.createFlowlet();
        }

        public Room[] relatedRooms(string relation)
        {
            return _base.relatedRooms(relation);
        }

        public IEnumerable<TorvenorAPI> recursiveIterate(string relation)
        {
            return _base.recursiveIterate(relation);
        }

        public string currentSenderId()
        {
            return _base.currentSenderId();
        }

        public Sender currentSender()
        {
            return _base.currentSender();
        }
    }
}
