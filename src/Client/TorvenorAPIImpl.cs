/*
 * Connects a bot object to the chat server. fromFile or withCustomPersistence builds a root
 * instance whose bot data and user data are one record, holding credentials, the alias map, the
 * last sent message id and flowlet state. startReceivingEvents feeds incoming messages to onMsg,
 * which finds handler methods on the bot by attribute and calls each with a ContextualTorvenorAPI
 * bound to that message. Handlers send through perform, which resolves or creates the room, posts
 * each message and records the returned form id and aliases, so later replies reach OnAlias
 * handlers. Failures are mostly printed and swallowed.
 */
using System;
using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Persistence;
using System.Collections.Generic;
using System.Reflection;
using QuaneLin.Client.Attributes;
using System.Linq;
using QuaneLin.Server;
using QuaneLin.Server.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
    /// <summary>
    /// Root API and event callback in one. Incoming messages are dispatched to attributed methods
    /// on the workflow object, each call getting a ContextualTorvenorAPI bound to that message.
    /// </summary>
    public class TorvenorAPIImpl : TorvenorAPI, EventsCallback
    {
        private BotData bdata;
        private UserData udata;
        private PersistenceLayer _data;
        /// <summary>
        /// Context outside any message: an AlisingContext over NoContextImpl. onMsg gives it to
        /// each ContextImpl as the base for lookups, and updateFlowlet uses it to find rooms by id.
        /// </summary>
        private Context nullcontext;
        private Factory factory;
        /// <summary>
        /// Bot object from startReceivingEvents; onMsg reflects over its public methods on each
        /// message, so handlers must be public and take one TorvenorAPI argument.
        /// </summary>
        private Object workflow;
        /// <summary>
        /// Handed to ServerAPIFactory.getFactory for each server call and to the event stream; null
        /// until setEndPoint runs.
        /// </summary>
        private string endpoint;
        private EventStream eventStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="TorvenorAPIImpl"/> class using the given filename as its data.
        /// The filename should contain all the initial api credentials, followed by the API data. 
        /// A new filename should be provided once the bot is deleted.
        /// </summary>
        /// <param name="filename">Filename.</param>
        private TorvenorAPIImpl (String filename){
            // Bot data and user data are the same TorvenorRecord, so credentials, aliases and
            // flowlet state all share one persistence store.
            _data = new FileLayer (filename);
            TorvenorRecord r = new TorvenorRecord (_data);
            bdata = r;
            udata = r;
            // Built after udata is assigned, since AlisingContext keeps the reference it is given.
            nullcontext = new AlisingContext (new NoContextImpl(), udata);
            factory = new FactoryImpl ();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TorvenorAPIImpl"/> class.
        /// Using a custom Persistence layer. If you chose to implement your own data layer using a different form of persitence
        /// you will need to use this constructor. Simply provide your own implementation of the Persistence layer. The Persistence layer
        /// does not have to fit any schema as long as it can process the JSON requests for reading and writing as specified by the PersistenceLayer 
        /// interface.
        /// </summary>
        /// <param name="pers">The Persistence Layer</param>
        private TorvenorAPIImpl (PersistenceLayer pers){
            _data = pers;
            TorvenorRecord r = new TorvenorRecord (_data);
            bdata = r;
            udata = r;
            nullcontext = new AlisingContext (new NoContextImpl (), udata);
            factory = new FactoryImpl ();
        }

        /// <summary>
        /// Leaves every field null; meant only for ContextualTorvenorAPI, which overrides the
        /// members that would touch them.
        /// </summary>
        protected TorvenorAPIImpl ()
        {

        }

        public static TorvenorAPI fromFile(string filename) {
            return new TorvenorAPIImpl (filename);
        }

        public static TorvenorAPI withCustomPersistence(PersistenceLayer data) {
            return new TorvenorAPIImpl (data);
        }

        /// <summary>
        /// Stores the value in the shared record and returns this, so calls chain as in the demo's
        /// Main.
        /// </summary>
        public override TorvenorAPI setEmail(string email)
        {
            udata.updateEmail (email);
            return this;
        }


        public override string getEmail(){
            return udata.getEmail ();
        }

        public override TorvenorAPI setPassword(string password)
        {
            udata.updatePassword(password);
            return this;
        }

        /// <summary>
        /// Blocks inside eventStream.run until the stream ends or throws. Exceptions are only printed, so a
        /// failed connection still returns this.
        /// </summary>
        public override TorvenorAPI startReceivingEvents(Object wf)
        {
            // Set before run, because callbacks arriving during run reflect over it.
            this.workflow = wf;
            eventStream = new EventStreamImpl();
            // Registering this as callback routes stream messages to onMsg and onEvent.
            eventStream.setCallback(this);
            try
            {
                eventStream.run(userData(), endpoint);
            }
            catch(Exception e) {
                Console.WriteLine(e.Message);
            }
            return this;
        }

        /// <summary>
        /// Stops the stream started in startReceivingEvents once its current fetch ends.
        /// </summary>
        public override TorvenorAPI stopReceivingEvents()
        {
            eventStream?.stop();
            return this;
        }

        /// <summary>
        /// Resolves the id perform posts to. An id containing @ is trimmed and sent to createRoom,
        /// as is a comma-joined list of the room's emails when the id is null; the server's _id
        /// wins, otherwise the room's own id is kept. Any other existing id is returned as is. A
        /// null id with no emails gives null, which makes perform stop.
        /// </summary>
        private string getRoomId(Room room) {
            RoomImpl roomimpl = (RoomImpl) room;
            String roomid = null;
            if (roomimpl.getId()!=null && roomimpl.getId().Contains("@")) {
                // we are in p2p room
                roomid = roomimpl.getId().Trim();
            } else if (roomimpl.getId()==null) {
                // check for p2p rooms
                if (roomimpl.getEmailsToAdd().ToArray().Count() > 0) {
                    // we are creating new rooms
                    roomid = "";
                    // Joins trimmed emails with commas and no spaces: u1 and " u2 " give u1,u2.
                    foreach (String email in roomimpl.getEmailsToAdd()) {
                        if (roomid.Length>0) {
                            roomid+=",";
                        }
                        roomid+=email.Trim();
                    }
                } else {
                    return null;
                }
            }

            if (roomid!=null) {
                try
                {
                    String name = roomimpl.getName();
                    // A null or blank name is sent as no-name.
                    if (name==null || name.Trim().Equals("")) {
                        name ="no-name";
                    }
                    // Credentials come from the shared record on every call.
                    string resp = ServerAPIFactory.getFactory(endpoint).createRoomAPI().createRoom(udata.getEmail(), udata.getPassword(), name, roomid);
                    Console.WriteLine("Resp:" + resp);
                    JObject js = JObject.Parse(resp);
                    if (js["_id"] != null)
                    {
                        return js.GetValue("_id").ToString();
                    }
                    return room.getId();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    // On a failed call or unparsable response the room's current id is used, which
                    // for a new room may be null.
                    return room.getId();
                }
            }
            else
            {
                return room.getId();
            }
        }


        /// <summary>
        /// Posts every queued message of the room in order, one send per message; a failing send is
        /// printed and the rest still go out.
        /// </summary>
        public override TorvenorAPI perform(Room room)
        {
            RoomImpl r = (RoomImpl)room;
            String roomid = getRoomId(room);
            // The resolved id is stored on the room before the null check, so a room that could
            // not be resolved keeps a null id.
            r.setId(roomid);
            if (roomid == null) {
                Console.WriteLine("Room not available");
                return this;
            }

            foreach (Message m in r.getMsgs())
            {
                Chatlet chatl = null;
                // Only chatlets get form id and alias bookkeeping; other messages are just sent.
                if (m is Chatlet)
                {
                     chatl = (Chatlet)m;
                }
                
                String msg = m.raw();
                MessageAPI ms = ServerAPIFactory.getFactory(endpoint).createMessageAPI();
                Console.WriteLine(msg);
                try
                {
                    string resp = ms.sendMessage(udata.getEmail(), udata.getPassword(), roomid, msg);
                    Console.WriteLine("Resp:" + resp);

                    // record the id
                    JObject js = JObject.Parse(resp);

                    string formid = null;
                    string msgid = null;
                    try {
                        // The response's text field is itself JSON holding the formid, so it is
                        // parsed again; if a lookup fails, any value not yet read stays null.
                        formid = (JObject.Parse(js.GetValue("text").ToString())).GetValue("formid").ToString();
                        msgid = js.GetValue("_id").ToString();
                    } catch (Exception ex) {
                        Console.WriteLine(ex.Message);
                    }
                     
                    if (chatl!=null) {
                        // The chatlet takes the server's form id, null included. The message id
                        // becomes the last id onMsg compares against, and each alias maps to the
                        // form id so onMsg can find OnAlias handlers for replies to it.
                        chatl.setFormId(formid);
                        udata.updateLastMsgId(msgid);
                        foreach (String id in chatl.getAlias())
                        {
                            udata.updateAlias(formid, id);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return this;
        }

        public override Factory objects()
        {
            return factory;
        }

        public override Context context()
        {
            return nullcontext;
        }


        public override BotData data() {
            return bdata;
        }

        public UserData userData() {
            return udata;
        }

        /// <summary>
        /// The handler gets the per-message API as its only argument; an exception it throws
        /// arrives wrapped by reflection, and only the wrapper's message is printed.
        /// </summary>
        private void invokeMethod(MethodInfo m, TorvenorAPI api) {
            try
            {
                m.Invoke(workflow, new Object[] { api });
            }
            catch(Exception e) {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Dispatches one incoming message: every OnMsg handler first, then OnAlias handlers for
        /// the aliases of its form id when the checks below pass, then the OnKeyword handler whose
        /// keyword equals the whole text. Each handler gets a ContextualTorvenorAPI around a new
        /// ContextImpl, so context() inside a handler describes this message.
        /// </summary>
        public void onMsg(JObject msg)
        {
            // get room, content, sender

            String msgid = null;
            String email = null;
            String roomid = ((msg.GetValue("roomId")).ToString());
            String contentS = ((msg.GetValue("text")).ToString());
            String formid = null;
            JObject content = null;
            String latAction = null;
            String type = null;
            String[] aliases = new String[0];
            Dictionary<String, MethodInfo> aliasMethods = new Dictionary<string, MethodInfo>();
            try
            {
                // When senderObj is present its JSON text replaces the sender value; ContextImpl
                // parses this string as JSON for name, email, userId and imageUrl.
                email = (msg.GetValue("sender")).ToString();
                if (msg["senderObj"] != null)
                {
                    email = (msg.GetValue("senderObj")).ToString();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            try
            {
                // msgid is read before the text is parsed, so it is set even for plain text. Text
                // that is not JSON or lacks formid leaves formid, aliases, type and latAction
                // unset.
                msgid = (msg.GetValue("_id").ToString());
                content = JObject.Parse(contentS);
                formid = (content.GetValue("formid")).ToString();

                if (formid != null)
                {
                    aliases = udata.getAlias(formid);
                }

                type = (content.GetValue("type")).ToString();
                if (content["latestAction"] != null) {
                    latAction = content.GetValue("latestAction").ToString();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            Flowlet wf = null;
            // The flowlet is found by form id first, then by room; without a form id no flowlet is
            // loaded.
            if (formid != null) {
                String f = udata.getFlowletForFormid(formid);
                if (f == null) {
                    f = udata.getFlowletForRoom(roomid);
                }
                if (f != null) {
                    wf = new FlowletImpl(f, JObject.Parse(udata.getFlowletData(f)));
                }
            }
                

            // build context
            ContextImpl ctx = new ContextImpl(email, roomid, udata.getEmail(), contentS, null, udata.getAlias(formid), this.context(), wf);

            // create a contextual api
            TorvenorAPI ctxApi = new ContextualTorvenorAPI(ctx, this);

            // Handler tables are rebuilt from workflow on every message.
            Dictionary<String, MethodInfo> keywordMethods = getKeywordMethods(workflow);
            ISet<MethodInfo> all = getAllMsgMethods (workflow);

            // iteratively run all the specified msg methods
            foreach (MethodInfo minfo in all) {
                try
                {
                    invokeMethod(minfo, ctxApi);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            // Alias handlers are looked up only for form replies ("latestAction" is "reply") or
            // location forms; otherwise aliasMethods stays empty and none run.
            if ((latAction != null && latAction.Equals("reply")) || (type != null && type.Equals("locform")))
            {
                aliasMethods = getAliasMethods(workflow);
            }
            // consider this only if this was not an old event

            string last_id = udata.getLastMsgId();
            foreach (String s in aliases)
            {
                // Alias handlers skip the message whose id equals the last id perform recorded,
                // and none run while getLastMsgId returns null.
                if (aliasMethods.ContainsKey(s) && last_id != null && !last_id.Equals(msgid))
                {
                    try
                    {
                        invokeMethod(aliasMethods[s], ctxApi);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            // Keywords match the whole text exactly: text create runs OnKeyword("create"), but
            // create now does not.
            if (keywordMethods.ContainsKey(contentS))
            {
                try
                {
                    invokeMethod(keywordMethods[contentS], ctxApi);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        public void onEvent(JObject evnt) 
        {
            String roomid = (evnt.GetValue("roomId")).ToString();
            String sender = (evnt.GetValue("sender")).ToString();

            // parse event
            ChatEvent ch = new EventImpl(evnt.ToString());
            // build context
            ContextImpl ctx = new ContextImpl(sender, roomid, udata.getEmail(), null, ch, new String[0], this.context(), null);
        }


        /// <summary>
        /// GetMethods returns public methods, inherited ones included; the set keeps each method
        /// once.
        /// </summary>
        public HashSet<MethodInfo> getAllMsgMethods(Object bot){
            HashSet<MethodInfo> mi = new HashSet<MethodInfo>();
            MethodInfo[] mln = bot.GetType().GetMethods();
            foreach (MethodInfo m in mln)
            {
                try
                {
                    var mat = m.GetCustomAttribute<OnMsg>(true);
                    if (mat != null)
                    {
                        mi.Add(m);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return mi;
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated keyword; the catch prints it and that method is
        /// dropped, so one handler per keyword is kept, whichever GetMethods lists first.
        /// </summary>
        public Dictionary<String, MethodInfo> getKeywordMethods(Object bot)
        {
            Dictionary<String, MethodInfo> mi = new Dictionary<String, MethodInfo>();
            MethodInfo[] mln = bot.GetType().GetMethods();
            foreach (MethodInfo m in mln)
            {
                try
                {
                    var mat = m.GetCustomAttribute<OnKeyword>(true);
                    if (mat != null)
                    {
                        mi.Add(mat.Value, m);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return mi;
        }

        /// <summary>
        /// Built like getKeywordMethods but keyed by alias; duplicate aliases keep one handler.
        /// </summary>
        public Dictionary<String, MethodInfo> getAliasMethods(Object bot)
        {
            Dictionary<String, MethodInfo> mi = new Dictionary<String, MethodInfo>();
            MethodInfo[] mln = bot.GetType().GetMethods();
            foreach (MethodInfo m in mln)
            {
                try
                {
                    var mat = m.GetCustomAttribute<OnAlias>(true);
                    if (mat != null)
                    {
                        mi.Add(mat.Value, m);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return mi;
        }


        /// <summary>
        /// Resends the flowlet's pending chatlets, saves its data under its id, then maps each
        /// chatlet's room and form id to the flowlet, which is what onMsg reads to load it for
        /// later messages.
        /// </summary>
        public override TorvenorAPI updateFlowlet(Flowlet w)
        {
            ISet<FlowletImpl.ChatletData> store = ((FlowletImpl)w).chatletsToResend();
            foreach (FlowletImpl.ChatletData cd in store) {
                // perform sets each chatlet's form id from the server, so this must precede the
                // mapping loop below.
                perform(context().byId(cd.room).post(cd.c));
            }
            ((FlowletImpl) w).markRefresh();


            JObject js = ((FlowletImpl) w).data();
            udata.updateFlowletData(w.id(), js.ToString());
            // update mapping
            foreach (FlowletImpl.ChatletData cd in store) {
                try {
                    
                    String formid = cd.c.getFormId();
                    // The room mapping is stored even without a form id; the form mapping is
                    // stored only when the send returned one.
                    udata.updateFlowletRoomidMapping(cd.room, w.id());
                    if (formid!=null) {
                        udata.updateFlowletFormidMapping(formid, w.id());
                    }
                }
                catch (Exception e) {
                    Console.WriteLine(e.Message);
                }
            }

            return this;
        }

        /// <summary>
        /// Read by startReceivingEvents and every server call; set it before those run.
        /// </summary>
        public override TorvenorAPI setEndPoint(string endpoint)
        {
            this.endpoint = endpoint;
            return this;
        }
    }

    /// <summary>
    /// Per-message API a handler receives. It is built with the protected constructor, so its own
    /// fields stay null. The overrides forward to the root instance, which keeps all stored state,
    /// while context() returns this message's ContextImpl. Chaining methods return this, so a chain
    /// inside a handler keeps the message context.
    /// </summary>
    public class ContextualTorvenorAPI : TorvenorAPIImpl
    {

        private Context _context;
        /// <summary>
        /// Root instance every forwarded call goes to.
        /// </summary>
        private TorvenorAPIImpl api;

        public ContextualTorvenorAPI (Context ctx, TorvenorAPIImpl api) 
        {
            _context = ctx;
            this.api = api;
        }

        public override TorvenorAPI setEmail(string email)
        {
            api.setEmail(email);
            return this;
        }

        public override string getEmail()
        {
            return api.getEmail();
        }

        public override TorvenorAPI setPassword(string password)
        {
            api.setPassword(password);
            return this;
        }

        public override TorvenorAPI startReceivingEvents(object wf)
        {
            api.startReceivingEvents(wf);
            return this;
        }

        public override TorvenorAPI stopReceivingEvents()
        {
            api.stopReceivingEvents();
            return this;
        }

        /// <summary>
        /// The send happens on the root; returning this keeps context() bound to the message for
        /// the next call in the chain.
        /// </summary>
        public override TorvenorAPI perform(Room room)
        {
            api.perform(room);
            return this;
        }

        public override TorvenorAPI updateFlowlet(Flowlet w)
        {
            api.updateFlowlet(w);
            return this;
        }

        public override Factory objects()
        {
            return api.objects();
        }

        public override Context context()
        {
            return _context;
        }

        public override BotData data()
        {
            return api.data();
        }


    }
}
