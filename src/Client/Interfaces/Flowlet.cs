/*
 * A flow's parameter store identified by an id: single values, list values built up by appending,
 * bulk reads by name, and a named chatlet bound to a room.
 */
using System;

namespace QuaneLin.Client.Interfaces
{
	public interface Flowlet
	{
		string id();
		Flowlet addToList(string param, string value);
		Flowlet setParams(String[] parameters, String[] values);
		Flowlet setParam(String name, String values);
		
		String[] parameters(String[] pnames);
		String[] listparam(String pname);

		Flowlet setChatlet(String name, Chatlet c, Room r);
		
		String getParam(String pname);
	}
}
