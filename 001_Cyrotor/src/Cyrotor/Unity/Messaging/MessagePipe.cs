/*
 * Wraps a send callback behind a disposable handle. SendMessage forwards the message and target ID
 * to the callback. For a pipe created by MessageBox, that places the message in the creating box's
 * queue. Dispose drops the callback, so later sends do nothing. The constructor and delegate are
 * internal, so only code in this assembly can build one.
 */
using System;

using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Messaging
{
	#region MessagePipe

	public class MessagePipe : IDisposable
	{
		#region Fields

		private MessagePipe.SendMessageCallback sendMessageCallback;

		private bool disposed;

		#endregion

		#region Constructors And Finalizers

		internal MessagePipe(MessagePipe.SendMessageCallback sendMessageCallback)
		{
			this.sendMessageCallback = sendMessageCallback;
		}
		~MessagePipe()
		{
			this.Dispose(false);
		}

		#endregion

		#region Methods

		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// After Dispose the callback is null and the message is silently dropped.
		/// </summary>
		public void SendMessage(ref Message message, SteamID steamIDRemote)
		{
			if (this.sendMessageCallback != null)
			{
				this.sendMessageCallback(ref message, steamIDRemote);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed == false)
			{
				this.sendMessageCallback = null;
				this.disposed = true;
			}
		}

		#endregion

		/// <summary>
		/// The ref parameter matches MessageBox's SendMessage and PushMessage signatures.
		/// </summary>
		internal delegate void SendMessageCallback(ref Message message, SteamID steamIDRemote);

	}

	#endregion

}
