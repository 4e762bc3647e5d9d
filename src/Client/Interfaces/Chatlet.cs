/*
 * A message that can be posted, can create replies and can carry string aliases.
 */
using System;

namespace QuaneLin.Client.Interfaces
{
	public interface Chatlet : Message
	{
		Reply createReply();
		Chatlet alias(String param);
		String[] getAlias();
	}
}
