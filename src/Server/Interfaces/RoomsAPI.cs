/*
 * Creates rooms and adds members, acting as the given user.
 */
using System;

namespace QuaneLin.Server.Interfaces
{
	public interface RoomsAPI
	{
		String createRoom(string email, String password, string name, string emails);
		String addMember(string email, String password, string groupid, string emails);
	}
}
