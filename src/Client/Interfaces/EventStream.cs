/*
 * Starts and stops an event feed for a user and endpoint and delivers its events to a callback;
 * run, stop and setCallback return an EventStream so calls can be chained.
 */
using System;

namespace QuaneLin.Client.Interfaces
{

	public interface EventStream
	{
		EventStream run(UserData udata, String endpoint);
		EventStream stop();
		EventStream setCallback(EventsCallback callback);
		bool isRunning();
	}
}
