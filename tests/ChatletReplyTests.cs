/*
 * Builds chatlets with the client classes and turns their JSON into the form shape the server
 * sends back after a reply, then reads the reply through ContextImpl.currentReply. The primary
 * test fills details.detitem.resps by hand, and the location test fills numresp and mresps. Each
 * then checks field values, form id and sender. Two more tests need no context: one edits a
 * BypassChatletCopy, and one checks how RoomImpl.inheritParams carries each parameter.
 */
using System;
using Newtonsoft.Json.Linq;
using QuaneLin.Client;
using QuaneLin.Client.Interfaces;
using Xunit;

namespace QuaneLin.Tests
{
	/// <summary>
	/// A form as the server sends it back after a reply, read back through ContextImpl.
	/// </summary>
	public class ChatletReplyTests
	{
		private const String SENDER = "{\"name\":\"ann\",\"email\":\"ann@test.example\",\"userId\":\"u1\"}";

		private static Reply replyTo (JObject form)
		{
			return new ContextImpl (SENDER, "room1", "bot@test.example", form.ToString (), null,
				new String[0], new NoContextImpl (), null).currentReply ();
		}

		[Fact]
		public void primaryReplyIsReadBackByFieldName ()
		{
			Factory f = new FactoryImpl ();
			JObject form = JObject.Parse (new PrimaryChatlet ().setQuestion ("Your details?")
				.setReplyScreen (f.form ()
					.addField (f.input ().label ("Name").name ("name"))
					.addField (f.select ().label ("Gender").name ("gender").addOption ("Female")))
				.raw ());
			form ["formid"] = "f1";
			form ["latestAction"] = "reply";
			// The values line up with the form's fields in order, name then gender. The assertion
			// below expects them back under those names.
			form ["details"] = JObject.Parse ("{\"detitem\":{\"resps\":[{\"user\":{\"userid\":\"u1\",\"useremail\":\"ann@test.example\",\"username\":\"ann\"},\"values\":[\"Ann\",\"Female\"],\"timestamp\":1}]}}");

			Reply reply = replyTo (form);
			Assert.Equal (new[] { "Ann", "Female" }, reply.extractFields (new[] { "name", "gender" }));
			Assert.Equal ("f1", reply.getFormId ());
			Assert.Equal ("ann@test.example", reply.senderEmail ());
		}

		[Fact]
		public void locationReplyIsTheLatestResponse ()
		{
			JObject form = JObject.Parse (new LocationChatlet ().setQuestion ("Where are you?").raw ());
			form ["formid"] = "f2";
			form ["numresp"] = "2";
			// resp2 is the later of the two responses, as numresp "2" says, so the reply must come
			// from it and not from resp1's "Old".
			form ["mresps"] = JObject.Parse ("{\"resp1\":{\"locname\":\"Old\"},\"resp2\":{\"userid\":\"u1\",\"useremail\":\"ann@test.example\",\"username\":\"ann\",\"tick\":5,\"locname\":\"Office\",\"lat\":\"1.5\"}}");

			Reply reply = replyTo (form);
			Assert.Equal ("Office", reply.getField ("locname"));
			Assert.Equal ("1.5", reply.getField ("lat"));
			Assert.Equal ("ann", reply.senderName ());
		}

		[Fact]
		public void editsToAChatletCopyAreInItsJson ()
		{
			// The setters must edit the copy's own JSON, which is why the assertions read the
			// copy's raw() output.
			BypassChatletCopy copy = new BypassChatletCopy (new PrimaryChatlet ().setQuestion ("Old"))
				.setQuestion ("New").setQuestionHtml ("<b>New</b>");
			JObject content = (JObject)JObject.Parse (copy.raw ()) ["content"];
			Assert.Equal ("New", (String)content ["text"]);
			Assert.Equal ("<b>New</b>", (String)content ["html"]);
		}

		[Fact]
		public void roomInheritsParamsByTheirInheritanceType ()
		{
			// Expected results: owner is copied as it is and secret is left out. For level, 5 plus
			// 2 gives 7. For day, mon is followed by tue in the list, so the new room gets tue.
			Room from = new RoomImpl ("r1")
				.addParam ("owner", "ann")
				.addParam ("secret", "x", InheritanceType.IGNORE, null)
				.addParam ("level", "5", InheritanceType.INCREMENT_BY, 2)
				.addParam ("day", "mon", InheritanceType.NEXT_IN_LIST, new[] { "mon", "tue", "wed" });

			Room to = new RoomImpl ("r2").inheritParams (from);
			Assert.Equal ("ann", to.param ("owner"));
			Assert.Null (to.param ("secret"));
			Assert.Equal ("7", to.param ("level"));
			Assert.Equal ("tue", to.param ("day"));
		}
	}
}
