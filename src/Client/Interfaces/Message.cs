using System;

namespace QuaneLin.Client.Interfaces
{
	/// <summary>
	/// NocBot gives every report post for a ticket one shared form id.
	/// </summary>
	public interface Message
	{
		/* Add relevant reply params/meta-data to the name actually sent to client */
		String raw();

		/* Setting the formid in the msg being posted */
		void setFormId(String formid);
		String getFormId();
	}
}
