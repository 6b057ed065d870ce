/*
 * Abstract Unity behaviour that streams debug text to a TCP listener at RemoteHost:RemotePort.
 * Connect opens the socket and, on success, sends one CLIENT_INFO record; subclasses then call
 * Send with records built by Encode. Each record is an ASCII line with fields separated by '^' and
 * ended by '\n', so a field value containing either character would split the record. Send does
 * nothing while disconnected, and after a socket error later sends stay silent until Connect is
 * called again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Cyrotor.Unity.Framework;
using UnityEngine;

public abstract class DebugClient : Cyrotor.Unity.Framework.Behaviour
{
	internal class ClientInfo
	{
		/// <summary>
		/// Shared by every ClientInfo in the process. It is drawn on the first construction from a
		/// generator seeded with the current tick count, and then reused.
		/// </summary>
		public static int SessionID = 0;

		public string MachineName { get; private set; }
		public string UserName { get; private set; }
		public Cyrotor.Unity.Framework.Version ApplicationVersion { get { return Cyrotor.Unity.Framework.Application.Version; } }
		public string ApplicationName { get { return Cyrotor.Unity.Framework.Application.Name; } }

		public ClientInfo(bool anonymous)
		{
			// Anonymous mode replaces the machine and user names with a fixed placeholder.
			if (anonymous)
			{
				this.MachineName = "Anonymous";
				this.UserName = "Anonymous";
			}
			else
			{
				this.MachineName = Environment.MachineName;
				this.UserName = Environment.UserName;
			}

			if (SessionID == 0)
			{
				Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)DateTime.Now.Ticks);
				SessionID = random.Next();
			}
		}
	}

	public string RemoteHost = "127.0.0.1";
	public int RemotePort = 11000;
	public bool AnonymousMode = false;

	private Socket socket = null;

	protected bool IsConnected { get { return this.socket != null && this.socket.Connected; } }
	private String FormattedHostname { get { return String.Format("{0}:{1}", RemoteHost, RemotePort); } }

	protected static string Encode(string key, string value)
	{
		return string.Format("METADATA^{0}^{1}\n", key, value);
	}

	protected void Send(string data)
	{
		// Encoding.ASCII turns any non-ASCII character into '?'.
		byte[] rawdata = Encoding.ASCII.GetBytes(data);
		if (this.IsConnected == false)
		{
			return;
		}

		try
		{
			this.socket.Send(rawdata);
		}
		catch (SocketException ex)
		{
			// The socket is dropped rather than closed, so IsConnected becomes false.
			this.socket = null;
			Network.LogWarning("[DebugClient] Connection lost with {0}: {1}.", FormattedHostname, ex.Message);
		}
		catch (Exception)
		{
			throw;
		}
	}

	virtual protected void Connect()
	{
		// IPAddress.Parse accepts only a numeric address literal, not a host name, and its
		// exception is raised before the try block.
		IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(RemoteHost), RemotePort);
		this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

		try
		{
			this.socket.Connect(remoteEP);
			this.socket.NoDelay = true;
		}
		catch (Exception e)
		{
			// On failure the socket field is kept but not connected, so IsConnected stays false
			// and Send drops any data.
			Network.LogWarning("[DebugClient] Cannot connect to {0}. {1}", FormattedHostname, e.Message);
			return;
		}

		Network.Log("[DebugClient] Connected to {0}.", FormattedHostname);
		this.SendInitialData();
	}

	virtual protected void SendInitialData()
	{
		ClientInfo clientInfo = new ClientInfo(AnonymousMode);
		this.Send(Encode(clientInfo));
	}

	protected void Disconnect()
	{
		if (this.IsConnected)
		{
			this.socket.Shutdown(SocketShutdown.Both);
			this.socket.Close();
			Network.Log("[DebugClient] Disconnected from {0}.", FormattedHostname);
		}
		// Cleared even when not connected, so a failed Connect leaves nothing behind.
		this.socket = null;
	}

	private static String Encode(ClientInfo clientInfo)
	{
		// CLIENT_INFO^[session ID]^[MachineName]^[User]^[Application Name]^[Application Version]
		return string.Format("CLIENT_INFO^{0}^{1}^{2}^{3}^{4}\n", ClientInfo.SessionID, clientInfo.MachineName, clientInfo.UserName, clientInfo.ApplicationName, clientInfo.ApplicationVersion);
	}
}
