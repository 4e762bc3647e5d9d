/*
 * Logs in with an email and password and returns a string.
 */
using System;

namespace QuaneLin.Server.Interfaces
{
	public interface LoginAPI
	{
		String login(String email, String password);
	}
}
