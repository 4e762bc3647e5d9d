/*
 * Holds a flowlet's parameters as a JSON object plus named chatlets, each tied to a room id, and
 * works out which chatlets must be sent again after parameters change. The constructor and data()
 * read and write the same layout of data and chatlets. Setters record changed keys, and setChatlet
 * marks its entry as forced. chatletsToResend picks forced chatlets and those whose JSON holds any
 * changed key, then copies the new values in. markRefresh clears both records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using QuaneLin.Client.Interfaces;

namespace QuaneLin.Client
{
	public class FlowletImpl:Flowlet
	{
		private String _id;

		/// <summary>
		/// pers must hold a data object and a chatlets object whose entries each have roomid and
		/// chatlet; data is reparsed, so later edits do not reach pers. Chatlets loaded here are
		/// not forced.
		/// </summary>
		public FlowletImpl(String id, JObject pers){
			_id = id;

			pobj = JObject.Parse(pers["data"].ToString());

			foreach(String cname in ((JObject)pers["chatlets"]).Properties().Select(p => p.Name)){
				JObject cData = (JObject)pers["chatlets"][cname];
				ChatletData data = new ChatletData (cData ["roomid"].ToString (),
					new SimpleJsonChatlet ((JObject)cData ["chatlet"]));

				chatlets.Add (cname, data);
			}
		}

		private Boolean hasKey(JObject chatlet, String key){
			return chatlet [key] != null;
		}

		/// <summary>
		/// Rebuilds the layout the constructor reads, copying the parameters and reparsing each
		/// chatlet's raw text.
		/// </summary>
		public JObject data(){
			JObject root = new JObject ();
			root.Add ("data", JObject.Parse(pobj.ToString()));
			JObject chatlets_root = new JObject ();
			root.Add ("chatlets", chatlets_root);
			foreach (var keyValue in chatlets) {
				var name = keyValue.Key;
				JObject cnode = new JObject ();
				chatlets_root.Add (name, cnode);
				cnode.Add ("roomid", chatlets [name].room);
				cnode.Add ("chatlet", JObject.Parse (
					chatlets [name].c.raw ()));
			}

			return root;
		}

		public class ChatletData{
			public String room;
			public Chatlet c;

			public ChatletData(String roomid, Chatlet c){
				this.c = c;
				room = roomid;
			}
		}

		private HashSet<String> updatedKeys = new HashSet<String>();
		private Dictionary<String, ChatletData> chatlets = new Dictionary<String, ChatletData>();
		/// <summary>
		/// Holds entries added by setChatlet; lookups match by reference, since ChatletData does
		/// not override equality.
		/// </summary>
		private HashSet<ChatletData> forceUpdate = new HashSet<ChatletData>();

		public void markRefresh(){
			forceUpdate.Clear ();
			updatedKeys.Clear ();
		}

		/// <summary>
		/// Example: after setParam("qty", "5"), a stored chatlet whose JSON has a top-level qty key
		/// is returned, and updateKey is called on its copy with the new value; a chatlet without
		/// qty is skipped unless setChatlet forced it. Each chosen entry is a new ChatletData, so
		/// swapping in the copy leaves the stored entry alone. Results depend on changes recorded
		/// since the last markRefresh.
		/// </summary>
		public HashSet<ChatletData> chatletsToResend(){
			HashSet<ChatletData> chatlets = new HashSet<ChatletData> ();
			//find chatlets which need to be updated
			foreach(var keyValue in this.chatlets){
				if(forceUpdate.Contains(keyValue.Value)){
					chatlets.Add(new ChatletData(keyValue.Value.room, keyValue.Value.c));
				}
				else{
					try{
						JObject c = JObject.Parse(keyValue.Value.c.raw());
						foreach(String key in updatedKeys){
							if(hasKey(c, key)){
								chatlets.Add(new ChatletData(keyValue.Value.room, keyValue.Value.c));
								break;
							}
						}
					}catch(Exception e){
						Console.WriteLine(e.Message);
					}
				}
			}

			foreach(ChatletData data in chatlets){
				try{
					SimpleJsonChatlet c = new SimpleJsonChatlet(data.c);
					JObject cobj = JObject.Parse(data.c.raw());
					data.c = c;

					foreach(String key in updatedKeys){
						if(hasKey(cobj, key)){
							c.updateKey(key, pobj[key]);
						}
					}
				}catch(Exception e){
					Console.WriteLine(e.Message);
				}
			}

			return chatlets;
		}

		private JObject pobj;

		/// <summary>
		/// Creates the list on first use; if param already holds a non-array value, the cast
		/// throws.
		/// </summary>
		public Flowlet addToList (String param, String value)
		{
			if(pobj[param] == null){
				pobj.Add(param, new JArray());
			}
			((JArray)pobj[param]).Add(value);
			updatedKeys.Add (param);
			return this;
		}

		public Flowlet setParams (String[] param, String[] values)
		{
			for(int i = 0; i < param.Length ; i++){
				// values must be at least as long as param.
				pobj [param [i]] = values [i];
				updatedKeys.Add (param [i]);
			}

			return this;
		}

		public Flowlet setParam (String name, String value)
		{
			pobj [name] = value;
			updatedKeys.Add (name);
			return this;
		}

		/// <summary>
		/// Each name must exist; a missing one makes ToString run on null and throw. String values
		/// come back as plain text, arrays as JSON text.
		/// </summary>
		public String[] parameters (String[] pnames)
		{
			String[] res = new String[pnames.Length];
			for (int i = 0; i < pnames.Length; i++) {
				res [i] = pobj [pnames [i]].ToString ();
			}
			return res;
		}

		public String getParam (String pname)
		{
			return pobj [pname].ToString ();
		}

		public String[] listparam (String pname)
		{
			JArray lobj = (JArray)pobj[pname];
			String[] res = new String[lobj.Count];
			for (int i = 0; i < res.Length; i++) {
				res [i] = lobj [i].ToString ();
			}

			return res;
		}

		/// <summary>
		/// A name already in use makes Dictionary.Add throw; the new entry stays forced until
		/// markRefresh.
		/// </summary>
		public Flowlet setChatlet (String name, Chatlet c, Room r)
		{
			ChatletData data = new ChatletData (r.getId(), c);
			chatlets.Add (name, data);
			forceUpdate.Add (data);
			return this;
		}

		public String id ()
		{
			return _id;
		}	
	}
}
