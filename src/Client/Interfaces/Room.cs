/*
 * A chat room handle with fluent setters: membership by email, posting chatlets and replies,
 * welcome text, event registration, named parameters with inheritance rules, and relations to
 * other rooms. NocBot chains create, add, setName and post on it.
 */
using System;

namespace QuaneLin.Client.Interfaces
{
	public interface Room
	{
		Room setId(String Id);
		Room setName(string name);
		
		String getName();

		Room add(string email);
		Room remove(string email);
		
		Room post(Chatlet chatlet);
		Room reply(Reply reply);
		
		Room welcome(string msg);
		Room registerForEvents();

		Room inheritParams(Room fromRoom);
		Room addParam(String param, String value);
		Room addParam(String param, String value, InheritanceType type, object extra);
		String param(String param);

		String getId();
		
		Room addRelation(String relation, Room roomwith);
	}
}
