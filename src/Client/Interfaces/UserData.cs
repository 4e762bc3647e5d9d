/*
 * Persistent per-user state: login credentials and token, the last seen message id and timestamp,
 * aliases per form id, and the mappings that tie flowlets to their data, form ids and room ids.
 * getAlias returns several aliases for one form id, and formidsByAlias does the lookup in the
 * other direction.
 */
using System;

namespace QuaneLin.Client.Interfaces
{
	public interface UserData
	{
		String getEmail();
		String getPassword();
		String getToken();
		String getUserId();
		String getLastMsgTimestamp();
		String[] getAlias(String formid);
		String getLastMsgId();
		
		void updateEmail(String email);
		void updatePassword(String password);
		void updateToken(String token);
		void updateUserId(String userId);
		void updateLastMsgTimestamp(String lastMsgTimestamp);
		void updateAlias(String formid, String alias);
		void updateLastMsgId(String msgid);
		
		String getFlowletData(String flowlet);
		void updateFlowletData(String id, String data);
		
		String getFlowletForFormid(String formid);
		void updateFlowletFormidMapping(String formid, String flowletid);
		
		String getFlowletForRoom(String roomid);
		void updateFlowletRoomidMapping(String roomid, String flowletid);

		String[] formidsByAlias(String alias);
	}
}
