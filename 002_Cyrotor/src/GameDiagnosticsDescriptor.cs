/*
 * Writes a JSON snapshot of the client and a session into the dump-files directory and returns the
 * file's path. The root has three sections: client details from DebugClient.ClientInfo, the
 * session's mode, hosting flag and three IDs, and every lobby-data key with its value as a string.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GameDiagnosticsDescriptor
{
	/// <summary>
	/// A null session throws before any file is written.
	/// </summary>
	public static string Generate(Session session)
    {
		if (session == null)
		{
			throw new NullReferenceException("session");
        }
		var root = new JObject();
		var clientInfo = new DebugClient.ClientInfo(false);
		var client_info = new JObject();
		client_info["session_id"] = DebugClient.ClientInfo.SessionID;
		client_info["app_name"] = clientInfo.ApplicationName;
		client_info["app_version"] = clientInfo.ApplicationVersion.ToString();
		client_info["usr_machine"] = clientInfo.MachineName;
		client_info["usr_name"] = clientInfo.UserName;

		var session_info = new JObject();
		session_info["session_mode"] = session.SessionMode.ToString();
		session_info["is_hosting"] = session.IsHosting;
		// IDs are cast to ulong and written as lowercase hex, e.g. 255 becomes "ff".
		session_info["steamid_user"] = ((ulong)session.SteamIDUser).ToString("x");
		session_info["steamid_lobby"] = ((ulong)session.SteamIDLobby).ToString("x");
		session_info["steamid_server"] = ((ulong)session.SteamIDServer).ToString("x");

		var lobbydata_set = new JObject();
		foreach (var key in session.GetLobbyDataKeys())
		{
			lobbydata_set[(string)key] = session.GetLobbyData(key).ToString();
        }

		root["client_info"] = client_info;
		root["session_info"] = session_info;
		root["lobbydata_set"] = lobbydata_set;

		// The file is named after the session ID, and File.CreateText overwrites, so a later call
		// with the same ID replaces the earlier dump.
		string filename = Path.Combine(EndlessSpace2Application.DumpFilesDirectory, string.Format("{0}.json", DebugClient.ClientInfo.SessionID));		
		using (StreamWriter writer = File.CreateText(filename))
		{
            JsonSerializer serializer = new JsonSerializer();
			serializer.Serialize(writer, root);
        }
		return (filename);
    }
}
