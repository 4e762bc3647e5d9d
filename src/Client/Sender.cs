using System;

namespace QuaneLin.Client
{
	/// <summary>
	/// The sender of the current message, as the event's sender object names it.
	/// </summary>
	public class Sender
	{
		private String name;
		private String email;
		private String userId;
		private String imageUrl;

		public Sender setName (String name)
		{
			this.name = name;
			return this;
		}

		public Sender setEmail (String email)
		{
			this.email = email;
			return this;
		}

		public Sender setUserId (String userId)
		{
			this.userId = userId;
			return this;
		}

		public Sender setImageUrl (String imageUrl)
		{
			this.imageUrl = imageUrl;
			return this;
		}

		public String getUserId ()
		{
			return userId;
		}
	}
}
