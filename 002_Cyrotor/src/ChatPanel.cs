/*
 * Shows chat messages from the chat client service as pooled ChatLine children of a scrolling
 * table and sends typed text back through that service. Load fetches weak references to the
 * session and chat services, and their setters move the event subscriptions, so Unload setting
 * them to null detaches both handlers. Incoming messages go through AddLine, which reuses pooled
 * lines and caps the history. A closed session or a single-player session empties the table. The
 * text field callbacks handle validation, the /clear command and up/down recall of recorded
 * commands.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using UnityEngine;

public class ChatPanel : GuiPanel, Cyrotor.Unity.Input.IInputHandler
{
	public Transform ChatLinePrefab;

	public AgeTransform ChatLinesTable;

	public AgeControlScrollView ChatLinesScrollView;

	public AgeControlTextField ChatTextField;

	/// <summary>
	/// Caps both the line history and the command history. ClearLines and RemoveOldestChatLine also
	/// use it as a sibling offset that places pooled lines after the live ones.
	/// </summary>
	protected const int MaxHistory = 50;

	protected string defaultContent;

	protected ChatLine lastLineAdded;

	protected ILobbySlotProvider lobbySlotProvider;

	protected List<ChatLine> chatLines = new List<ChatLine>();

	/// <summary>
	/// Hidden lines kept for reuse. AddLine takes from the end, and lines come back here from
	/// ClearLines and RemoveOldestChatLine.
	/// </summary>
	protected List<ChatLine> chatLinesPool = new List<ChatLine>();

	/// <summary>
	/// Position in previousCommands used for recall; right after a command is recorded it equals
	/// Count, which is one past the newest entry.
	/// </summary>
	private int commandsCarret;

	private WeakReference<ISessionService> privateSessionService;

	private WeakReference<IChatClientService> privateChatClientService;

	private List<string> previousCommands = new List<string>();

	protected WeakReference<ISessionService> SessionService
	{
		get
		{
			return privateSessionService;
		}
		set
		{
			// Target is checked before unsubscribing because the service behind the weak reference
			// may already be gone.
			if (privateSessionService != null && privateSessionService.Target != null)
			{
				privateSessionService.Target.SessionChange -= SessionService_SessionChange;
			}
			privateSessionService = value;
			if (privateSessionService != null && privateSessionService.Target != null)
			{
				privateSessionService.Target.SessionChange += SessionService_SessionChange;
			}
		}
	}

	protected WeakReference<IChatClientService> ChatClientService
	{
		get
		{
			return privateChatClientService;
		}
		set
		{
			if (privateChatClientService != null && privateChatClientService.Target != null)
			{
				privateChatClientService.Target.OnChatMessageReceived -= ChatClientService_OnChatMessageReceived;
			}
			privateChatClientService = value;
			if (privateChatClientService != null && privateChatClientService.Target != null)
			{
				privateChatClientService.Target.OnChatMessageReceived += ChatClientService_OnChatMessageReceived;
			}
		}
	}

	public virtual bool CanHandleInput()
	{
		return true;
	}

	public virtual bool HandleInput(StaticString inputAction)
	{
		return false;
	}

	public override void Load()
	{
		base.Load();
		defaultContent = string.Empty;
		ChatTextField.ReplaceInputText(defaultContent);
		ChatLinesTable.StrictVisibility = true;
		SessionService = Services.GetServiceWeakRef<ISessionService>();
		ChatClientService = Services.GetServiceWeakRef<IChatClientService>();
	}

	public override void Unload()
	{
		SessionService = null;
		ChatClientService = null;
		base.Unload();
	}

	protected override void Refresh()
	{
		base.Refresh();
		ChatLinesTable.ArrangeChildren(true);
	}

	protected virtual void AddLine(ChatMessage message)
	{
		// Once more than 50 lines are live, the oldest one is recycled before a new one is added.
		if (chatLines.Count > 50)
		{
			RemoveOldestChatLine();
		}
		ChatLine chatLine;
		if (chatLinesPool.Count > 0)
		{
			chatLine = chatLinesPool[chatLinesPool.Count - 1];
			chatLinesPool.RemoveAt(chatLinesPool.Count - 1);
		}
		else
		{
			chatLine = ChatLinesTable.InstantiateChild<ChatLine>(ChatLinePrefab, "ChatLine");
		}
		chatLines.Add(chatLine);
		// Sibling indexes are rewritten so the table order matches chatLines, with the newest line
		// last.
		for (int i = 0; i < chatLines.Count; i++)
		{
			chatLines[i].transform.SetSiblingIndex(i);
		}
		chatLine.AgeTransform.ComputeExtents();
		chatLine.MessageLabel.AgeTransform.ComputeExtents();
		chatLine.Bind(message, lobbySlotProvider);
		// While the panel is hidden the line is bound but stays hidden. The sound plays only for
		// shown messages that lack the system type bit.
		if (base.Shown)
		{
			chatLine.Show();
			ChatLinesTable.Sort();
			if ((message.Option & ChatMessageOption.TypeSystem) != ChatMessageOption.TypeSystem)
			{
				Gui.PlaySound(3638926890u);
			}
		}
		else
		{
			chatLine.Hide();
		}
	}

	protected ChatMessage SetMessageOptionFromTab(string messageString, ChatTab tab)
	{
		ChatMessage result = null;
		IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
		Gui.AssertNotNull(playerRepositoryService);
		// Exact type checks: any ChatTab subclass other than ChatTabAlliance matches neither
		// branch, and null is returned.
		if (tab.GetType() == typeof(ChatTabAlliance))
		{
			result = new ChatMessage(playerRepositoryService.GetPlayerByEmpireIndex(Gui.PlayerEmpire.Index).SteamID, null, messageString, ChatMessageOption.RecipientAlliance);
		}
		else if (tab.GetType() == typeof(ChatTab))
		{
			result = new ChatMessage(playerRepositoryService.GetPlayerByEmpireIndex(Gui.PlayerEmpire.Index).SteamID, null, messageString, ChatMessageOption.RecipientGlobal);
		}
		return result;
	}

	protected virtual bool CanShowLineFromTab(ChatLine chatLine, ChatTab chatTab)
	{
		IAllianceRepositoryService allianceRepositoryService;
		// An alliance-filtered line that carries alliance data shows only if it belongs to the
		// player's current alliance. Every other line shows when the tab's filters share any
		// option bit with the message.
		if ((chatTab.MessageFilters & ChatMessageOption.RecipientAlliance) != 0 && (chatLine.ChatMessage.Option & ChatMessageOption.RecipientAlliance) != 0 && chatLine.AllianceMessage != null && (allianceRepositoryService = Services.GetService<IAllianceRepositoryService>()) != null)
		{
			return allianceRepositoryService.FindAllianceOf(Gui.PlayerEmpire) == chatLine.AllianceMessage;
		}
		return (chatTab.MessageFilters & chatLine.ChatMessage.Option) != 0;
	}

	protected void ClearLines()
	{
		for (int i = 0; i < chatLines.Count; i++)
		{
			chatLines[i].Unbind();
			chatLines[i].Hide(true);
			// Index 50 plus the pool size keeps pooled lines after every live line in sibling
			// order.
			chatLines[i].transform.SetSiblingIndex(50 + chatLinesPool.Count);
			chatLinesPool.Add(chatLines[i]);
		}
		chatLines.Clear();
	}

	protected virtual void OnTextFieldGainFocusCb(GameObject obj = null)
	{
		// Clears the field only while it still shows defaultContent, so typed text survives when
		// focus returns.
		if (ChatTextField.Label.Text == defaultContent)
		{
			ChatTextField.ReplaceInputText(string.Empty);
		}
	}

	protected virtual void OnTextFieldLoseFocusCb(GameObject obj = null)
	{
	}

	protected virtual void OnTextFieldValidateCb(GameObject obj = null)
	{
		string inputText = ChatTextField.Label.Text.Trim();
		// Blank or whitespace-only input sends nothing and, if the panel is visible, only drops
		// focus.
		if (string.IsNullOrEmpty(inputText))
		{
			if (base.Visible)
			{
				AgeManager.Instance.FocusedControl = null;
			}
			return;
		}
		string lowerText = inputText.ToLower();
		// The trimmed text is compared without regard to case. /clear is handled locally and
		// recorded for recall, while ordinary messages are posted and not recorded.
		if (lowerText == "/clear")
		{
			RecordCommandInHistory(inputText);
			ClearLines();
			ChatTextField.ReplaceInputText(string.Empty);
			return;
		}
		ChatMessage chatMessage = new ChatMessage(inputText);
		ChatClientService.Target.PostMessage(chatMessage);
		ChatTextField.ReplaceInputText(string.Empty);
	}

	protected virtual void OnTextFieldKeyDownCb(GameObject obj = null)
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			AgeManager.Instance.FocusedControl = null;
		}
		else if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			OnHistoryUp();
		}
		else if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			OnHistoryDown();
		}
	}

	protected virtual void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		if (e.Action == SessionChangeAction.SessionClosed)
		{
			ClearLines();
		}
		else if (e.Session != null)
		{
			// lobbySlotProvider becomes null for a session that does not provide lobby slots, and
			// AddLine passes it to each line as it is.
			lobbySlotProvider = e.Session as ILobbySlotProvider;
			if (e.Session.SessionMode == SessionMode.Single)
			{
				ClearLines();
			}
		}
	}

	protected virtual void ChatClientService_OnChatMessageReceived(object sender, ChatMessageReceivedEventArgs e)
	{
		// Any exception is logged and goes no further than this handler.
		try
		{
			AddLine(e.Message);
			RefreshNow();
			// Scrolls to the bottom so the newest line is in view.
			ChatLinesScrollView.ResetDown();
		}
		catch (System.Exception ex)
		{
			Gui.LogException(ex);
		}
	}

	/// <summary>
	/// Must be run as a coroutine; the field's validate target is set only after one frame has
	/// passed.
	/// </summary>
	protected IEnumerator ActivateChatAtNextFrame()
	{
		yield return null;
		ChatTextField.OnValidateObject = base.gameObject;
	}

	protected virtual void RemoveOldestChatLine()
	{
		chatLines[0].Unbind();
		chatLines[0].Hide(true);
		chatLines[0].transform.SetSiblingIndex(50 + chatLinesPool.Count);
		chatLinesPool.Add(chatLines[0]);
		chatLines.RemoveAt(0);
		// The remaining lines each move down one index.
		for (int i = 0; i < chatLines.Count; i++)
		{
			chatLines[i].transform.SetSiblingIndex(i);
		}
	}

	protected void RecordCommandInHistory(string command)
	{
		// At 50 entries the oldest is dropped first. Then any earlier copy of the command is
		// removed so that it moves to the end; with the history [a, b], recording a gives [b, a].
		if (previousCommands.Count >= 50)
		{
			previousCommands.RemoveAt(0);
		}
		for (int i = 0; i < previousCommands.Count; i++)
		{
			if (previousCommands[i] == command)
			{
				previousCommands.RemoveAt(i);
				break;
			}
		}
		previousCommands.Add(command);
		// With the caret one past the end, the first Up recalls this command.
		commandsCarret = previousCommands.Count;
	}

	private void OnHistoryUp()
	{
		// Up stops at the oldest entry; from caret 2 in a three-entry history it shows entry 1.
		if (commandsCarret > 0)
		{
			commandsCarret--;
			ChatTextField.ReplaceInputText(previousCommands[commandsCarret]);
		}
	}

	private void OnHistoryDown()
	{
		// Down moves toward the newest entry and stops on it.
		if (commandsCarret < previousCommands.Count - 1)
		{
			commandsCarret++;
			ChatTextField.ReplaceInputText(previousCommands[commandsCarret]);
		}
	}
}
