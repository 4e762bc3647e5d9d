/*
 * Runs a support-ticket workflow as chat handlers. Keyword and alias attributes route each
 * incoming command or reply to a method. Every chatlet a handler posts carries a "ticketid:N"
 * alias, so the next reply can find its ticket. Each ticket is stored as a JSON string in the
 * "ticketdata" section of api.data(), keyed by its id; each handler reloads it, changes a field
 * and writes it back. The flow runs create, assignment, accepted, currloc, clientloc and feedback.
 * setup must first link a NOC room to a TL room, and report lists today's tickets for the current
 * room.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaneLin.Server;
using System.Net.Http;

using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Attributes;

namespace QuaneLin.Client.Workflow
{
	public class NocBot
	{
		/// <summary>
		/// Parallel with NEW_TICKET_LABELS: entry i of each names and labels one form input, so
		/// both arrays need the same length and order.
		/// </summary>
		private readonly String[] NEW_TICKET_PARAMS = new String[] {"issue","addr","lsi","srno"};
		private readonly String[] NEW_TICKET_LABELS = new String[] {"Issue","Address","LSI","SR NO#"};
		private readonly String ASSIGNEE = "assignee";

		/// <summary>
		/// The order here sets the line order of the ticket HTML, and REPORT_LABELS must match it
		/// index for index.
		/// </summary>
		private readonly String[] REPORT_PARAMS = new String[] {"ticketid", "issue","addr","lsi","srno","assignee", "acceptor", "curloc", "clientloc", "status"};
		private readonly String[] REPORT_LABELS = new String[] {"Ticket","Issue","Address","LSI","SR NO","Assigned To", "Acceptor", "Current Location", "Client Loc", "Status"};

		/// <summary>
		/// DAILY_REPORT_LABELS builds the header row and DAILY_REPORT_PARAMS builds the cells, so
		/// the two must keep the same length or the columns shift.
		/// </summary>
		private readonly String[] DAILY_REPORT_PARAMS = new String[] {"ticketid", "issue", "acceptor", "status"};
		private readonly String[] DAILY_REPORT_LABELS = new String[] {"Ticket", "Issue", "Acceptor", "Status"};
	
		[OnKeyword("create", false)]
		public void onCreateKeyword(TorvenorAPI api) {
			// create a form
			Form f = api.objects().form();

			// Adds one input per ticket field; the reply returns each value under its param name,
			// which createTicket reads back.
			for(int i=0;i<NEW_TICKET_PARAMS.Length;i++) {
				f.addField(api.objects().input().label(NEW_TICKET_LABELS[i]).name(NEW_TICKET_PARAMS[i]));
			}

			// The "create" alias routes the filled form to onNewTicket.
			api.perform(api.context().currentRoom().post(new PrimaryChatlet()
				.setQuestion("New call")
				.setReplyScreen(f)
				.setReplyLabel("Create")
				.alias("create")));
		}

		[OnAlias("create")] 
		public void onNewTicket(TorvenorAPI api) {

			// Stores the ticket and then posts its summary to the TL room with an assignee input.
			// If no TL room is mapped for the current room, createTicket returns null and nothing
			// is posted.
			String ticketId = createTicket(api);
			if(ticketId == null) return;
			JObject ticketData = getTicketData(api, ticketId);

			api.context().currentReply().extractFields(NEW_TICKET_PARAMS);
			api.context().currentReply().raw();

			Chatlet ticketchatlet = new PrimaryChatlet()
				.setQuestionHtml(getTicketHtml(ticketData, false))
				.setReplyScreen(api.objects().form().addField(api.objects().input().name(ASSIGNEE).label("Assign To")))
				.setReplyLabel("Assign")
				.alias("assignment")
				.alias("ticketid:" + ticketId);

			api.perform(api.context().byId(ticketData["tlroom"].ToString()).post(ticketchatlet));
		}

		[OnAlias("assignment")]
		public void onTicketAssign(TorvenorAPI api) {
			// Saves the chosen assignee and then asks the TL room to accept, using a one-button
			// action aliased "accepted".
			String ticketId = getTicketId(api);
			JObject ticketData = getTicketData(api, ticketId);
			ticketData[ASSIGNEE] = api.context().currentReply().getField(ASSIGNEE);
			api.data().addField("ticketdata", ticketId, ticketData.ToString());

			api.perform(api.context().byId(ticketData["tlroom"].ToString()).post(new PrimaryChatlet()
				.setQuestionHtml(getTicketHtml(ticketData, false))
				.setReplyAction("Accept", "accepted", "1")
				.alias("accepted")
				.alias("ticketid:" + ticketId)));

		}

		[OnAlias("accepted")]
		public void onAccept(TorvenorAPI api) {
			// Records who pressed Accept (name and email) and republishes the report. It then
			// creates a new room, adds the acceptor and asks for their location.
			String ticketId = getTicketId(api);
			JObject ticketData = getTicketData(api, ticketId);
			String acceptorEmail = api.context().currentReply().senderEmail();
			ticketData["acceptor"] = api.context().currentReply().senderName();
			ticketData["acceptorEmail"] = acceptorEmail;
			api.data().addField("ticketdata", ticketId, ticketData.ToString());
			publishReport(api, ticketId);

			api.perform(api.context().create().add(acceptorEmail).setName("NOC Bot").post(new LocationChatlet()
					.setQuestion("Submit your current location")
					.alias("currloc")
					.alias("ticketid:" + ticketId)
				));
		}

		[OnAlias("currloc")]
		public void onUpdateCurrentLocation(TorvenorAPI api) {
			// Saves the submitted locname as curloc and asks the same acceptor, in another new
			// room, to report again on reaching the client site.
			String ticketId = getTicketId(api);
			JObject ticketData = getTicketData(api, ticketId);
			String acceptorEmail = api.context().currentReply().senderEmail();
			ticketData["curloc"] = api.context().currentReply().getField("locname");
			api.data().addField("ticketdata", ticketId, ticketData.ToString());
			publishReport(api, ticketId);

			api.perform(api.context().create().add(acceptorEmail).setName("NOC Bot").post(new LocationChatlet()
				.setQuestion("Submit once reach client location")
				.alias("clientloc")
				.alias("ticketid:" + ticketId)
			));
		}

		[OnKeyword("setup", false)]
		/** Configure a room for noc or tl */
		public void onSetupKeyword(TorvenorAPI api) {
			// Posts a form that asks whether the current room is a noc or tl room, together with
			// the TL's email.
			api.performPostInCurrentRoom(new PrimaryChatlet()
				.setQuestion("Configure Room type")
				.setReplyScreen(api.objects().form().addField(api.objects().select().name("reptype").label("Room Type")
					.addOption("noc").addOption("tl")).addField(api.objects().input().name("repcode").label("Email of TL")))
				.alias("setup"));
		}

		[OnAlias("setup")]
		/** Handle response on above */
		public void onSetup(TorvenorAPI api) {
			// Worked example: noc room R1 answers noc with email E, storing noc1[R1]=E; tl room R2
			// answers tl with E, storing noc1[R2]=E and noc2[E]=R2. getTLRoom from R1 then goes R1
			// to E to R2.
			String roomId = api.context().currentRoom().getId();
			String type = api.context().currentReply().getField("reptype");
			String tlemail = api.context().currentReply().getField("repcode");
			if(type.Equals("noc")) {
				// add a mapping from this room to tl email
				api.data().addField("noc1", roomId, tlemail);
			} else if(type.Equals("tl")) {
				// check for incomplete mapping
				try {
					// If this room was mapped to an email before, that email's noc2 entry is
					// cleared before the new mapping is written; a lookup failure is only printed
					// and setup goes on.
					String partialnoc = api.data().getField("noc1", roomId);
					api.data().addField("noc2", partialnoc, null); // entry is created, but with is null as it is not complete
				} catch(Exception e) {
					Console.WriteLine (e.Message);
				}
				// make full mapping
				api.data().addField("noc1", roomId, tlemail);
				api.data().addField("noc2", tlemail, roomId);
			}
		}


		[OnAlias("clientloc")]
		public void onUpdateClientLocation(TorvenorAPI api) {
			// Saves locname as clientloc and sends the acceptor a status form with three fixed
			// choices plus free-text remarks.
			String ticketId = getTicketId(api);
			JObject ticketData = getTicketData(api, ticketId);
			String acceptorEmail = api.context().currentReply().senderEmail();
			ticketData["clientloc"] = api.context().currentReply().getField("locname");
			api.data().addField("ticketdata", ticketId, ticketData.ToString());
			publishReport(api, ticketId);

			api.perform(api.context().create().add(acceptorEmail).setName("NOC Bot").post(new PrimaryChatlet()
				.setQuestion("Update status for Ticket:" + ticketId)
				.setReplyScreen(api.objects().form().addField(api.objects().select().name("status").label("Status")
					.addOption("Issue Resolved").addOption("Issue Not Resolved").addOption("Issue Pending Resolved")).
					addField(api.objects().input().name("remarks").label("Remarks")))
				.alias("feedback")
				.alias("ticketid:" + ticketId)
			));
		}

		[OnAlias("feedback")] 
		public void onFeedback(TorvenorAPI api) {
			String ticketId = getTicketId(api);
			JObject ticketData = getTicketData(api, ticketId);
			// Status and remarks are joined with a space; for example, "Issue Resolved" and "done"
			// are stored as "Issue Resolved done".
			ticketData["status"] = api.context().currentReply().getField("status")+" "+api.context().currentReply().getField("remarks");
			api.data().addField("ticketdata", ticketId, ticketData.ToString());
			publishReport(api, ticketId);
		}

		private String getTicketId(TorvenorAPI api) {
			// Returns the text after the first alias that starts with "ticketid:", a
			// nine-character prefix; for example, "ticketid:42" gives "42". Returns null when
			// there are no aliases or none match.
			String[] aliases = api.context().currentChatletAlias();
			if(aliases == null) return null;
			foreach(String s in aliases) {
				if(s.StartsWith("ticketid:")) {
					return s.Substring(9);
				}
			}
			return null;
		}

		private JObject getTicketData(TorvenorAPI api, String ticketId) {
			// Returns null when no ticket is stored under that id; otherwise returns the parsed
			// JSON.
			String ticketDataStr = api.data().getField("ticketdata", ticketId);
			if(ticketDataStr != null)
				return JObject.Parse(ticketDataStr);
			return null;
		}

		private String getTicketHtml(JObject data, bool includeEmpty) {
			// Builds one div for each REPORT_PARAMS entry present in data, and includeEmpty adds
			// blank lines for the missing ones. For example, {ticketid:7, issue:"fan"} without
			// includeEmpty gives <div><div>Ticket: 7</div><div>Issue: fan</div></div>.
			String html = "<div>";
			for(int i=0;i<REPORT_PARAMS.Length;i++) {
				if(data[REPORT_PARAMS[i]] != null) {
					html += "<div>" + REPORT_LABELS[i] + ": " + data[REPORT_PARAMS[i]].ToString() + "</div>";
				} else if (includeEmpty) {
					html += "<div>" + REPORT_LABELS[i] + ": </div>";
				}
			}
			html += "</div>";
			return html;
		}

		private void publishReport(TorvenorAPI api, String ticketId) {
			// Posts the full report, blank lines included, to every room listed in publishtorooms.
			JObject ticketData = getTicketData(api, ticketId);

			String formid = null;
			// The report form id is created once per ticket and saved, so every later report for
			// the ticket carries the same id.
			if(ticketData["reportformid"] != null) {
				formid = ticketData["reportformid"].ToString();
			} else {
				// A GUID with its hyphens removed and lower-cased: 32 hex characters.
				formid = Guid.NewGuid().ToString().Replace("-","").ToLower();
				ticketData.Add("reportformid", formid);
			}
			api.data().addField("ticketdata", ticketId, ticketData.ToString());

			PrimaryChatlet reportchatlet = new PrimaryChatlet()
				.setQuestionHtml(getTicketHtml(ticketData, true));

			BypassChatletCopy bypasschatlet = new BypassChatletCopy(reportchatlet);
			// The form id is set on the BypassChatletCopy wrapper, and the wrapper is what each
			// room receives.
			bypasschatlet.setFormId(formid);

			JArray rooms = (JArray)ticketData["publishtorooms"];
			for(int i=0;i<rooms.Count;i++) {
				api.perform(api.context().byId(rooms[i].ToString()).post(bypasschatlet));
			}
		}

		private String getTLRoom(TorvenorAPI api) {
			// Two-step lookup: noc1 maps this room to a TL email, and noc2 maps that email to the
			// TL room id. Any exception is printed and gives null.
			try {
				String partialnoc = api.data().getField("noc1", api.context().currentRoom().getId());
				return api.data().getField("noc2", partialnoc);
			} catch(Exception e) {
				Console.WriteLine (e.Message);
				return null;
			}		
		}

		private String createTicket(TorvenorAPI api)
		{
			// record the ticket
			api.data().addToField("ticksequence", "ticketid", 1);
			String ticketId = api.data().getField("ticksequence", "ticketid");

			String noc = api.context().currentRoom().getId();
			String tl = getTLRoom(api);
			// The counter has already moved on, so a ticket id is used up even when this returns
			// null.
			if(tl == null) return null; // no valid tl has been setup

			// Reports go to both the originating NOC room and the TL room.
			JArray publishtorooms = new JArray();
			publishtorooms.Add(noc);
			publishtorooms.Add(tl);

			JObject ticketData = new JObject();
			ticketData.Add("publishtorooms", publishtorooms);
			ticketData.Add("ticketid", ticketId);
			ticketData.Add("nocroom", noc);
			ticketData.Add("tlroom", tl);

			// Copies each create-form answer into the ticket under the same key.
			for(int i=0;i<NEW_TICKET_PARAMS.Length;i++) {
				ticketData.Add(NEW_TICKET_PARAMS[i], api.context().currentReply().getField(NEW_TICKET_PARAMS[i]));
			}

			addToTicketList(api, ticketId);

			api.data().addField("ticketdata", ticketId, ticketData.ToString());

			return ticketId;
		}

		private void addToTicketList(TorvenorAPI api, string ticketId) {
			// Appends the id to a JSON array stored under today's local date in yyyy-MM-dd form;
			// the first ticket of a day starts a new array.
			String ticketListKey = DateTime.Now.ToString("yyyy-MM-dd");
			JArray ticketList = null;
			String ticketListStr = api.data().getField("ticketlist", ticketListKey);
			if(ticketListStr == null) {
				ticketList = new JArray();
			} else {
				ticketList = JArray.Parse(ticketListStr);
			}
			ticketList.Add(ticketId);

			api.data().addField("ticketlist", ticketListKey, ticketList.ToString());
		}

		public static void Main(string[] args)
		{
			// create the api
			TorvenorAPI api = TorvenorAPIImpl.fromFile("torvenor.data")
				.setEmail("noc-bot@mail.example")
				.setPassword("YOUR_PASSWORD");

			// send a first message
			api.perform(api.context().byId("YOUR_ROOM_ID").post(new TextChatlet("Hello..")));
			api.startReceivingEvents(new NocBot());
		}

		[OnKeyword("report",false)]
		public void onReport(TorvenorAPI api) {
			// Lists today's tickets for the current room; when no ticket was created today, it
			// posts nothing.
			String ticketListKey = DateTime.Now.ToString("yyyy-MM-dd");
			JArray ticketList = null;
			String ticketListStr = api.data().getField("ticketlist", ticketListKey);
			if(ticketListStr == null) return;
			ticketList = JArray.Parse(ticketListStr);
			publishDailyReport(api, ticketList);
		}

		private void publishDailyReport(TorvenorAPI api, JArray tickets) {
			// Renders a table: a header row from DAILY_REPORT_LABELS, then one row for each ticket
			// whose nocroom or tlroom is the current room, with a blank cell for any missing
			// field. If no ticket matches, the table is replaced by a plain message.
			String currentRoomId = api.context().currentRoom().getId();

			int count = 0;

			String html = "<table border=\"1\" cellpadding=\"1\" cellspacing=\"0\">";
			{
				html += "<tr>";
				for(int i=0;i<DAILY_REPORT_LABELS.Length;i++) {			
					html += "<td>" + DAILY_REPORT_LABELS[i] + "</td>";	
				}
				html += "</tr>";
			}
			for(int i=0;i<tickets.Count;i++) {
				JObject ticketData = getTicketData(api, tickets[i].ToString());
				if(((string)ticketData["nocroom"]).Equals(currentRoomId) 
					|| ((string)ticketData["tlroom"]).Equals(currentRoomId)) {
					count++;
					html += "<tr>";
					for(int j=0;j<DAILY_REPORT_PARAMS.Length;j++) {
						if(ticketData[DAILY_REPORT_PARAMS[j]] != null) {
							html += "<td>" + ticketData[DAILY_REPORT_PARAMS[j]].ToString() + "</td>";
						} else {
							html += "<td> </td>";
						}
					}
					html += "</tr>";
				}
			}
			html += "</table>";
			if(count == 0) html = "No tickets for today";
			PrimaryChatlet reportchatlet = new PrimaryChatlet().setQuestionHtml(html);
			api.perform(api.context().currentRoom().post(reportchatlet));
		}
	}
	
}
