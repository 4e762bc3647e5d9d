/*
 * An exception type for authentication failures, with an optional inner cause.
 */
using System;

namespace QuaneLin.Server
{
	public class AuthException : Exception
	{
		public AuthException(string msg) : base(msg) {}

		public AuthException(string msg, Exception e) : base(msg,e){}
	}
}
