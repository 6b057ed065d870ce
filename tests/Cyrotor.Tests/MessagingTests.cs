/*
 * Ignites the Steam manager, confirms that it registers no networking service, and then builds a
 * server box and a client box, each connected to the other's message pipe with a zero Steam id. A
 * request sent by the client is received only by the server, and a response then travels back to
 * the client. The finally block removes the Steam services the manager registered, so later tests
 * don't find them.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Steam;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The message boxes of a game server and its client in one process, joined by pipes, with the
	// Steam networking service absent as in a local session.
	public class MessagingTests
	{
		[Fact]
		public void TwoBoxesJoinedByPipesHandEachOtherTheirMessagesWithoutSteamNetworking()
		{
			var steam = new GameObject("Steam").AddComponent<SteamManager>();
			Coroutine.StartCoroutine(steam.Ignite()).RunUntilIsFinished();
			try
			{
				Assert.Null(Services.GetService<ISteamNetworkingService>());
				var server = new MessageBox(new SteamNetworkingProxy(SteamAPI.SteamGameServerNetworking, true));
				var client = new MessageBox(new SteamNetworkingProxy(SteamAPI.SteamNetworking, false));
				client.Connect(SteamID.Zero, server.MessagePipe);
				server.Connect(SteamID.Zero, client.MessagePipe);

				Message request = new TimeSynchronizationRequestMessage(12.5);
				client.SendMessage(ref request, SteamID.Zero);
				IMessage received;
				SteamID remote;
				// The sender's own queue stays empty, so a message does not loop back to the box
				// that sent it.
				Assert.False(client.TryReceiveMessage(out received, out remote));
				Assert.True(server.TryReceiveMessage(out received, out remote));
				// The server receives the very object that was sent, not a copy rebuilt from
				// bytes.
				Assert.Same(request, received);
				// One send yields exactly one message: a second receive finds the queue empty.
				Assert.False(server.TryReceiveMessage(out received, out remote));

				Message response = new TimeSynchronizationResponseMessage(12.5, 40.0);
				server.SendMessage(ref response, SteamID.Zero);
				Assert.True(client.TryReceiveMessage(out received, out remote));
				// Only the id is checked on the response. It is compared as a short cast from the
				// MessageID value.
				Assert.Equal((short)MessageID.TimeSynchronizationResponse, received.ID);

				client.Dispose();
				server.Dispose();
			}
			finally
			{
				Services.RemoveService<ISteamService>();
				Services.RemoveService<ISteamServerService>();
				Services.RemoveService<ISteamClientService>();
				Services.RemoveService<ISteamMatchMakingService>();
			}
		}
	}
}
