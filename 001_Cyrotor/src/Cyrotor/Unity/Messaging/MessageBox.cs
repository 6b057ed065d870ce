/*
 * Collects incoming messages from several sources into one locked queue, which the owner drains
 * with TryReceiveMessage. The sources are a Steam networking event, pipes handed out through the
 * MessagePipe property, and direct PushMessage calls. SendMessage routes each recipient by its
 * Steam ID. If Connect registered a pipe for that ID, the message goes through the pipe, typically
 * into another box's queue in the same process. Otherwise it goes out through the Steam proxy. The
 * proxy's Role decides which Steam event is subscribed in the constructor and unsubscribed in
 * Dispose.
 */
using System;
using System.Collections.Generic;

using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;

namespace Cyrotor.Unity.Messaging
{
	#region MessageBox

	public class MessageBox : IDisposable
	{
		#region Fields
		
		private ISteamNetworkingService steamNetworkingService;

		private bool disposed;

		/// <summary>
		/// Serializes whole SendMessage calls; the queue has its own lock, taken wherever the queue
		/// is read or written.
		/// </summary>
		private readonly object sendMessageLock = new object();

		/// <summary>
		/// Maps a recipient's ID, converted to UInt64, to the pipe that replaces Steam delivery for
		/// it.
		/// </summary>
		private Dictionary<UInt64, MessagePipe> pipes = new Dictionary<UInt64, MessagePipe>();

		private Queue<KeyValuePair<Message, SteamID>> queue = new Queue<KeyValuePair<Message, SteamID>>();

		#endregion

		#region Constructors And Finalizers

		public MessageBox(Cyrotor.Unity.Steam.SteamNetworkingProxy steamNetworkingProxy)
		{
			this.SteamIDUser = SteamID.Zero;
			var steamService = Cyrotor.Unity.Framework.Services.GetService<ISteamService>();
			if (steamService.IsSteamRunning == true)
			{
				this.SteamIDUser = steamService.SteamUser.SteamID;
			}
			this.SteamNetworkingProxy = steamNetworkingProxy;
			this.SteamNetworkingSendMode = SteamNetworking.EP2PSend.k_EP2PSendReliableWithBuffering;
			this.steamNetworkingService = Cyrotor.Unity.Framework.Services.GetService<ISteamNetworkingService>();
			// Role picks which Steam event feeds the queue. Dispose reads Role again to
			// unsubscribe from the same one. A local session runs without the Steam networking
			// service: its boxes are joined by pipes alone.
			if (this.steamNetworkingService == null)
			{
			}
			else if (steamNetworkingProxy.Role == true)
			{
				// Role true listens to the game-server event instead of the client one.
				this.steamNetworkingService.GameServerMessageReceived += this.SteamNetworkingService_MessageReceived;
			}
			else
			{
				this.steamNetworkingService.MessageReceived += this.SteamNetworkingService_MessageReceived;
			}
		}

		/// <summary>
		/// Dispose(false) still unsubscribes and clears the collections.
		/// </summary>
		~MessageBox()
		{
			this.Dispose(false);
		}

		#endregion Constructors And Finalizers

		#region Properties

		/// <summary>
		/// Each read builds a new pipe bound to this box's enqueue callback. Handing it to another
		/// box's Connect makes that box's sends to the given ID land in this queue. Disposing one
		/// pipe does not affect the others.
		/// </summary>
		public MessagePipe MessagePipe
		{
			get
			{
				return new MessagePipe(this.MessagePipe_SendMessageCallback);
			}
		}

		public SteamNetworking.EP2PSend SteamNetworkingSendMode
		{
			get;
			set;
		}

		private SteamID SteamIDUser
		{
			get;
			set;
		}

		private SteamNetworkingProxy SteamNetworkingProxy
		{
			get;
			set;
		}

		#endregion

		#region Methods

		public void Clear()
		{
			lock (this.queue)
			{
				this.queue.Clear();
			}
		}

		public void Connect(SteamID steamIDRemote, MessagePipe messagePipe)
		{
			// Removing first lets Connect replace an existing pipe without a duplicate-key error.
			// Passing null just disconnects, and sends to that ID fall back to Steam.
			this.pipes.Remove((UInt64)steamIDRemote);
			if (messagePipe != null)
			{
				this.pipes.Add((UInt64)steamIDRemote, messagePipe);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		public void PushMessage(ref Message message, SteamID steamIDRemote)
		{
			lock (this.queue)
			{
				this.queue.Enqueue(new KeyValuePair<Message, SteamID>(message, steamIDRemote));
			}
		}

		/// <summary>
		/// Throws on a null array but skips null entries. For each remaining ID, a registered pipe
		/// wins over Steam. If there is no pipe and the proxy is null, the message is dropped for
		/// that ID.
		/// </summary>
		public void SendMessage(ref Message message, params SteamID [] steamIDRemotes)
		{
			if (steamIDRemotes == null)
			{
				throw new ArgumentNullException();
			}

			MessagePipe messagePipe = null;

			lock (this.sendMessageLock)
			{
				for (int i = 0; i < steamIDRemotes.Length; i++)
				{
					if (steamIDRemotes[i] == null)
						continue;

					if (this.pipes.TryGetValue((UInt64)steamIDRemotes[i], out messagePipe))
					{
						messagePipe.SendMessage(ref message, steamIDRemotes[i]);
					}
					else if (this.SteamNetworkingProxy != null)
					{
						this.SteamNetworkingProxy.SendP2PMessage(steamIDRemotes[i], message, this.SteamNetworkingSendMode);
					}
				}
			}
		}

		/// <summary>
		/// When the queue is empty it returns false, with a null message and SteamID.Zero.
		/// </summary>
		public bool TryReceiveMessage(out IMessage message, out SteamID steamIDRemote)
		{
			lock (this.queue)
			{
				if (this.queue.Count > 0)
				{
					var pair = this.queue.Dequeue();
					message = pair.Key;
					steamIDRemote = pair.Value;
					return true;
				}
			}

			message = null;
			steamIDRemote = SteamID.Zero;
			return false;
		}

		/// <summary>
		/// Unsubscribing sits outside the disposed check, so it runs on every call; removing a
		/// handler that is not attached does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (this.steamNetworkingService == null)
			{
			}
			else if (this.SteamNetworkingProxy.Role == true)
			{
				this.steamNetworkingService.GameServerMessageReceived -= this.SteamNetworkingService_MessageReceived;
			}
			else
			{
				this.steamNetworkingService.MessageReceived -= this.SteamNetworkingService_MessageReceived;
			}

			// The guard makes the clearing run only once, whether Dispose is called directly or
			// from the finalizer.
			if (this.disposed == false)
			{
				this.SteamIDUser = SteamID.Zero;
				this.pipes.Clear();
				this.queue.Clear();
				this.disposed = true;
			}
		}
		/// <summary>
		/// Every pipe from the MessagePipe property calls this, so pipe sends join the same queue
		/// as Steam messages.
		/// </summary>
		private void MessagePipe_SendMessageCallback(ref Message message, SteamID steamIDRemote)
		{
			lock (this.queue)
			{
				this.queue.Enqueue(new KeyValuePair<Message, SteamID>(message, steamIDRemote));
			}
		}
		/// <summary>
		/// Uses the same lock as TryReceiveMessage, so an enqueue and a dequeue never interleave.
		/// </summary>
		private void SteamNetworkingService_MessageReceived(object sender, SteamNetworkingMessageReceivedEventArgs e)
		{
			lock (this.queue)
			{
				this.queue.Enqueue(new KeyValuePair<Message, SteamID>(e.Message, e.SteamIDRemote));
			}
		}

		#endregion

	}

	#endregion

}
