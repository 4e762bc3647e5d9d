/*
 * A posted answer to a chatlet: named fields that can be read one at a time or in bulk, plus who
 * sent it.
 */
using System;

namespace QuaneLin.Client.Interfaces
{

	public interface Reply : Message
	{
		Reply addField(String name, String value);
		String getField(String name);

		String[] extractFields(string[] fields);
		String sender();
		
		String senderEmail();
		String senderName();
	}
}
