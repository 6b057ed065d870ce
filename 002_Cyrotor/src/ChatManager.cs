/*
 * Runs the chat. Outgoing messages pass through the hooks in registration order, then are either
 * kept locally or serialized into the lobby. Lobby texts tagged "c:/" are decoded, sent through
 * the receive hooks, stored and announced. BindServices wires the session service, builds the
 * read-only message view and registers the built-in hooks, and only then publishes the two chat
 * services. The session arrives through session change events. Both subscriptions are swapped
 * inside the property setters, so assigning null unsubscribes; Releasing depends on this.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Interop.Steamworks;
using System.Collections.ObjectModel;
using System;

public class ChatManager : Manager, IChatClientService, IChatControllerService, IService
{
	private ISessionService sessionService;
	private Session session;

	private readonly List<ChatMessage> messages = new List<ChatMessage>();
	private readonly List<IChatMessageHook> hooks = new List<IChatMessageHook>();

	public ChatManager()
	{
	}

	public event EventHandler<ChatMessageReceivedEventArgs> OnChatMessageReceived;
	public event EventHandler<ChatMessagePostedEventArgs> OnChatMessagePosted;

	public ReadOnlyCollection<ChatMessage> ReadOnlyMessages { get; private set; }
	public SteamID SteamIDUser
	{
		get
		{
			return this.Session.SteamIDUser;
		}
	}
	public ILobbySlotProvider LobbySlotProvider
	{
		get
		{
			return this.Session;
		}
	}

	private ISessionService SessionService
	{
		get
		{
			return this.sessionService;
		}
		set
		{
			if (this.sessionService != null)
			{
				this.sessionService.SessionChange -= new EventHandler<SessionChangeEventArgs>(this.ISessionService_SessionChange);
			}
			this.sessionService = value;
			if (this.sessionService != null)
			{
				this.sessionService.SessionChange += new EventHandler<SessionChangeEventArgs>(this.ISessionService_SessionChange);
			}
		}
	}
	private Session Session
	{
		get
		{
			return this.session;
		}
		set
		{
			if (this.session != null)
			{
				this.session.LobbyChatMessage -= new EventHandler<LobbyChatMessageEventArgs>(this.Session_LobbyChatMessage);
			}
			this.session = value;
			if (this.session != null)
			{
				this.session.LobbyChatMessage += new EventHandler<LobbyChatMessageEventArgs>(this.Session_LobbyChatMessage);
			}
		}
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		yield return base.BindService<ISessionService>(delegate(ISessionService s)
		{
			this.SessionService = s;
		});

		// The view wraps the live list, so clearing or removing messages shows at once through
		// ReadOnlyMessages.
		this.ReadOnlyMessages = this.messages.AsReadOnly();

		// The order matters. "/time" is dropped before recipient parsing runs.
		// ChatDefaultOptionHook runs after ChatRecipientHook, so it adds ScopeNetwork to a whisper
		// whose scope was cleared, and it never overrides RecipientWhisper with RecipientGlobal.
		this.RegisterHook(new ChatCommandsHook(this));
		this.RegisterHook(new ChatRecipientHook(this));
		this.RegisterHook(new ChatDefaultOptionHook());
		this.RegisterHook(new ChatVisibilityHook(this));

		// The cheat hook is registered last, and only for builds at Protected accessibility or
		// lower, or when modding tools are enabled.
		if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Cyrotor.Accessibility.Protected || Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools)
		{
			this.RegisterHook(new ChatCheatsHook());
		}

		Services.AddService<IChatClientService>(this);
		Services.AddService<IChatControllerService>(this);
		yield break;
	}

	public void RegisterHook(IChatMessageHook hook)
	{
		this.hooks.Add(hook);
	}

	public void UnregisterHook(IChatMessageHook hook)
	{
		this.hooks.Remove(hook);
	}

	public bool PostMessage(ChatMessage message)
	{
		// A session is required even for messages that stay local.
		if (this.Session == null)
		{
			Network.LogError("Session is null, cannot post chat message.");
			return false;
		}
		for (int i = 0; i < this.hooks.Count; i++)
		{
			// The first DropMessage stops the remaining hooks and reports success without sending.
			// Error reports failure. Any result outside the four known values throws.
			switch (this.hooks[i].PrePostMessageHook(message))
			{
				case ChatMessageHookResult.Done:
				case ChatMessageHookResult.Irrelevant:
					break;

				case ChatMessageHookResult.DropMessage:
					return true;
				case ChatMessageHookResult.Error:
					return false;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		// ScopeLocal is tested first, so a message carrying both scope flags is only received
		// locally and never sent. Local messages still go through the receive hooks, including the
		// visibility check.
		if ((message.Option & ChatMessageOption.ScopeLocal) == ChatMessageOption.ScopeLocal)
		{
			this.ReceiveMessage(message);
		}
		else if ((message.Option & ChatMessageOption.ScopeNetwork) == ChatMessageOption.ScopeNetwork)
		{
			var str = message.Serialize();
			// The "c:/" prefix marks lobby text as chat; Session_LobbyChatMessage only accepts
			// text with this tag and strips it.
			this.Session.SendLobbyChatMessage("c:/" + str);
		}
		// The posted event fires for local and network messages alike, but not for dropped or
		// failed ones.
		this.NotifyChatMessagePosted(message);
		return true;
	}

	public void RemoveMessages()
	{
		this.messages.Clear();
	}

	public int RemoveMessages(Predicate<ChatMessage> predicate)
	{
		return this.messages.RemoveAll(predicate);
	}

	protected override void Releasing()
	{
		base.Releasing();
		Cyrotor.Unity.Framework.Services.RemoveService<IChatClientService>();
		Cyrotor.Unity.Framework.Services.RemoveService<IChatControllerService>();
		this.messages.Clear();
		this.hooks.Clear();
		this.SessionService = null;
		this.Session = null;
	}

	/// <summary>
	/// Builds a new message from the JSON payload that arrives from the lobby and then runs the
	/// normal reception path on it.
	/// </summary>
	private void ReceiveMessage(string jsonMessage)
	{
		var newMessage = new ChatMessage();
		newMessage.Populate(jsonMessage);

		this.ReceiveMessage(newMessage);
	}
	private void ReceiveMessage(ChatMessage message)
	{
		// On reception, DropMessage and Error both discard the message silently, so it is neither
		// stored nor announced.
		for (int i = 0; i < this.hooks.Count; i++)
		{
			switch (this.hooks[i].PreReceiveMessageHook(message))
			{
				case ChatMessageHookResult.Done:
				case ChatMessageHookResult.Irrelevant:
					break;

				case ChatMessageHookResult.DropMessage:
				case ChatMessageHookResult.Error:
					return;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		// The sender's name and colour come from the lobby slot that matches From; when no slot
		// matches, they keep whatever they already hold.
		if (this.LobbySlotProvider != null)
		{
			var lobbySlot = this.LobbySlotProvider.GetBySteamID(message.From);
			if (lobbySlot != null)
			{
				message.PlayerName = lobbySlot.Username;
				message.PlayerColorIndex = lobbySlot.ColorIndex;
			}
		}
		// The timestamp is Unity's game time in seconds, not a wall-clock date.
		message.Time = UnityEngine.Time.time;
		this.messages.Add(message);
		this.NotifyChatMessageReceived(message);
	}

	private void NotifyChatMessageReceived(ChatMessage message)
	{
		if (this.OnChatMessageReceived != null)
		{
			this.OnChatMessageReceived(this, new ChatMessageReceivedEventArgs(message));
		}
	}

	private void NotifyChatMessagePosted(ChatMessage message)
	{
		if (this.OnChatMessagePosted != null)
		{
			this.OnChatMessagePosted(this, new ChatMessagePostedEventArgs(message));
		}
	}

	private void ISessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		// A TearDown clears the history before the session reference is replaced; every change
		// action takes the new session from the event.
		switch (e.Action)
		{
			case SessionChangeAction.TearDown:
				this.messages.Clear();
				break;
		}
		this.Session = (Session)e.Session;
	}

	private void Session_LobbyChatMessage(object sender, LobbyChatMessageEventArgs e)
	{
		if (e.Message.StartsWith("c:/"))
		{
			// Substring(3) removes exactly the "c:/" tag; lobby texts without it are ignored.
			this.ReceiveMessage(e.Message.Substring(3));
		}
	}
}
