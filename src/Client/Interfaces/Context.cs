/*
 * Gives a handler its view of the event it is handling: the room, chatlet, reply, sender and
 * flowlet involved, plus lookups of rooms and chatlets by id, alias, reference or relation. NocBot
 * reads the current room, the current reply and the chatlet aliases through it.
 */
using System;
using System.Collections.Generic;

namespace QuaneLin.Client.Interfaces
{
	public interface Context
	{
		Room currentRoom();
		Room p2p(String email);
		Room byId(String id);
		Room create();
		
		Chatlet currentChatlet();
		Chatlet chatletById(String id);
		Chatlet raw(String message);

		QuaneLin.Client.Interfaces.Reply currentReply();

		ChatEvent currentEvent();

		String[] currentKeywordParams();
		String[] currentChatletAlias();
		String currentRoomAlias();
		
		Chatlet chatletByRef(String reference);

		Flowlet currentFlowlet();
		Flowlet createFlowlet();
		
		Room[] relatedRooms(string relation);

		IEnumerable<TorvenorAPI> recursiveIterate(string relation);
		
		Chatlet[] chatletByAlias(String alias);

		String currentSenderId();
		
		Sender currentSender();
	}
}
