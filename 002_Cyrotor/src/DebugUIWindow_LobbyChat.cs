/*
 * Shows a debug chat console for the current lobby session. On the first successful BuildContext,
 * Initialize finds the session service, the current session and the chat client service. The
 * property setters subscribe this window to SessionChange and OnChatMessageReceived, removing the
 * old subscription first. Each received message goes through ProcessMessage, which appends one
 * formatted line to the content string that RenderWindowBody shows. A session change resets both
 * the log and the input. The bottom button row posts sample system messages, clears the log, or
 * rebuilds it by replaying ReadOnlyMessages.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;

public class DebugUIWindow_LobbyChat : DebugUIWindow_Draggable
{
    private bool initialized;
    private ISessionService sessionService;
    private IChatClientService chatClientService;
    /// <summary>
    /// Grows by one line for each processed message until Clear, Reload or a session change empties
    /// it.
    /// </summary>
    private string content = string.Empty;
    private string input = string.Empty;

    #region Accessors

    private ISessionService SessionService
    {
        get { return this.sessionService; }

        set
        {
            // The handler is removed from the old service before the swap, so a replaced service
            // stops calling this window. Assigning the same instance again removes and re-adds the
            // handler, leaving exactly one, because delegates with the same target and method
            // compare equal.
            if (this.sessionService != null)
            {
                // The getter still returns the old service here, because the field has not been
                // replaced yet.
                this.SessionService.SessionChange -= new EventHandler<SessionChangeEventArgs>(this.ISessionService_SessionChange);
            }

            this.sessionService = value;

            if (this.sessionService != null)
            {
                this.SessionService.SessionChange += new EventHandler<SessionChangeEventArgs>(this.ISessionService_SessionChange);
            }
        }
    }


    private IChatClientService ChatClientService
    {
        get { return this.chatClientService; }

        set
        {
            if (this.chatClientService != null)
            {
                this.chatClientService.OnChatMessageReceived -= new EventHandler<ChatMessageReceivedEventArgs>(this.IChatClientService_OnChatMessageReceived);
            }

            this.chatClientService = value;

            if (this.chatClientService != null)
            {
                this.chatClientService.OnChatMessageReceived += new EventHandler<ChatMessageReceivedEventArgs>(this.IChatClientService_OnChatMessageReceived);
            }
        }
    }

    /// <summary>
    /// Always set to the current Session, so username lookups for user messages go through the
    /// session.
    /// </summary>
    private ILobbySlotProvider LobbySlotProvider
    {
        get;
        set;
    }

    private Session Session
    {
        get;
        set;
    }

    #endregion Accessors

    #region DebugUIWindow_Data impl

    /// <summary>
    /// Attempt to build the context.
    /// </summary>
    /// <returns>True if the context was built, false otherwise.</returns>
    public override bool BuildContext()
    {
        if (!base.BuildContext()) return false;

        // Initialize is retried on each BuildContext until it succeeds once; after that only the
        // base check matters.
        if (!this.initialized)
        {
            this.initialized = this.Initialize();
            if (!this.initialized) return false;
        }

		return true;
    }

    #endregion DebugUIWindow_Data impl

    #region Processing

    public void ProcessMessage(ChatMessage message)
    {
        string text = string.Empty;
        // NoFormat is checked first and wins over the type flags, so a TypeSystem|NoFormat message
        // is appended as is, with no "[%System]" prefix or added colour.
        if ((message.Option & ChatMessageOption.NoFormat) == ChatMessageOption.NoFormat)
        {
            this.content += message.Text + "\n";
            return;
        }

        if ((message.Option & ChatMessageOption.TypeSystem) == ChatMessageOption.TypeSystem)
        {
            // For example, the text "hello" becomes "<color=#FFC000>[%System] hello</color>".
            text += string.Format("<color=#FFC000>[%System] {0}</color>", message.Text);
            this.content += text + "\n";
            return;
        }

        // Recipient flags are checked in order Global, Whisper, Alliance, Party, and the first
        // match decides the colour; for example a whisper "hi" from slot user Player1 becomes
        // "<color=#FF00C0>[Player1] hi</color>". Messages with none of the three type flags add
        // nothing.
        if ((message.Option & ChatMessageOption.TypeUser) == ChatMessageOption.TypeUser)
        {
            global::Session.Assert(message.From != null && message.From.IsValid);
            // The sender's SteamID is resolved to a lobby slot to show its username instead of the
            // raw ID.
            text += string.Format("[{0}]", this.LobbySlotProvider.GetBySteamID(message.From).Username);
            if ((message.Option & ChatMessageOption.RecipientGlobal) == ChatMessageOption.RecipientGlobal)
            {
                text = string.Format("<color=#FFFFFF>{0} {1}</color>", text, message.Text);
            }
            else if ((message.Option & ChatMessageOption.RecipientWhisper) == ChatMessageOption.RecipientWhisper)
            {
                text = string.Format("<color=#FF00C0>{0} {1}</color>", text, message.Text);
            }
            else if ((message.Option & ChatMessageOption.RecipientAlliance) == ChatMessageOption.RecipientAlliance)
            {
                text = string.Format("<color=#0080FF>{0} {1}</color>", text, message.Text);
            }
            else if ((message.Option & ChatMessageOption.RecipientParty) == ChatMessageOption.RecipientParty)
            {
                text = string.Format("<color=#00C000>{0} {1}</color>", text, message.Text);
            }
            else
            {
                text = string.Format("{0} {1}", text, message.Text);
            }

            this.content += text + "\n";
            return;
        }
    }

    #endregion Processing

    #region DebugUIWindow impl

    /// <summary>
    /// Awake call from Unity
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(600f, 400f);
    }

    /// <summary>
    /// Render the window contents.
    /// </summary>
    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;

        // Without a session only the label is drawn; the chat controls and debug buttons are
        // hidden.
        if (this.Session == null)
        {
            GUILayout.Label("No Session.");
            return;
        }

        // ExpandHeight lets the log take the vertical space left above the input row.
        GUILayout.Label(this.content, GUILayout.ExpandHeight(true));

        GUILayout.BeginHorizontal();
        // TextField returns the edited text each frame, so it must be stored back to keep what the
        // user typed.
        input = GUILayout.TextField(input);
        if (GUILayout.Button("Send", GUILayout.Width(80f)))
        {
            // The post result is ignored here; ProcessInput clears the field either way.
            this.ProcessInput();
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("post:System"))
        {
            Debug_System();
        }

        if (GUILayout.Button("post:LocalSystem"))
        {
            Debug_LocalSystem();
        }

        if (GUILayout.Button("post:SystemNoFormat"))
        {
            Debug_SystemNoFormat();
        }

        if (GUILayout.Button("Clear"))
        {
            Debug_Clear();
        }

        if (GUILayout.Button("Reload"))
        {
            Debug_Reload();
        }
        GUILayout.EndHorizontal();

        GUI.skin = null;
    }

    #endregion DebugUIWindow impl

    private void Debug_System()
    {
        // Builds a system message with no sender or recipient and posts it through the chat
        // service, as a test of the system formatting path.
        ChatClientService.PostMessage(new ChatMessage
        {
            From = null,
            To = null,
            Text = "This is a system message.",
            Option = ChatMessageOption.TypeSystem
        });
    }

    private void Debug_LocalSystem()
    {
        // Same as Debug_System but with ScopeLocal added to the options.
        ChatClientService.PostMessage(new ChatMessage
        {
            From = null,
            To = null,
            Text = "This is a local system message.",
            Option = ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal
        });
    }

    private void Debug_SystemNoFormat()
    {
        // Combines TypeSystem with NoFormat to test the raw path, where the embedded colour tag is
        // kept as is.
        ChatClientService.PostMessage(new ChatMessage
        {
            From = null,
            To = null,
            Text = "This is a <color=#FF0000>unformatted</color> message.",
            Option = ChatMessageOption.TypeSystem | ChatMessageOption.NoFormat
        });
    }

    private void Debug_Clear()
    {
        // Clears only this window's view; the chat service's stored messages are untouched, so
        // Reload can rebuild them.
        this.content = string.Empty;
        this.input = string.Empty;
    }

    private void Debug_Reload()
    {
        this.Debug_Clear();

        // Replays the service's stored messages through the same formatting used for live ones,
        // rebuilding the log from scratch after Debug_Clear.
        foreach (var message in this.chatClientService.ReadOnlyMessages)
        {
            this.ProcessMessage(message);
        }
    }

    #region Session Event Handling

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    /// <returns>True if Initialized, false otherwise</returns>
    private bool Initialize()
    {
        // Assigning through the property subscribes to SessionChange at once, even if a later
        // check fails; a retry reassigns and swaps the handler instead of adding a second one.
        this.SessionService = Cyrotor.Unity.Framework.Services.GetService<ISessionService>();
        if (this.SessionService == null) return false;
        
        // A null session casts to null, so the check that follows rejects it; LobbySlotProvider
        // follows the same value.
        this.Session = (Session)this.SessionService.Session;
        this.LobbySlotProvider = this.Session;
        if (this.Session == null) return false;

        // Subscribes to incoming messages through the ChatClientService setter.
        this.ChatClientService = Cyrotor.Unity.Framework.Services.GetService<IChatClientService>();
        if (this.ChatClientService == null) return false;

        return true;
    }

    private bool ProcessInput()
    {
        if (string.IsNullOrEmpty(this.input)) return false;
        // The input is cleared whether or not the post succeeds, and the caller receives the post
        // result.
        var result = this.ChatClientService.PostMessage(new ChatMessage(this.input));
        this.input = string.Empty;
        return result;
    }

    /// <summary>
    /// Handles chat messages received from the chat client service.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="ChatMessageReceivedEventArgs"/> instance containing the event data.</param>
    private void IChatClientService_OnChatMessageReceived(object sender, ChatMessageReceivedEventArgs e)
    {
        ProcessMessage(e.Message);
    }

    /// <summary>
    /// Handles the SessionChange Event of the SessionProvider
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">SessionChange's Event Arguments</param>
    private void ISessionService_SessionChange(object sender, SessionChangeEventArgs e)
    {
        // Every change action replaces the session, possibly with null, which makes the window
        // show "No Session.", and wipes the log and the input.
        this.Session = (Session)e.Session;
        this.LobbySlotProvider = this.Session;
        this.content = string.Empty;
        this.input = string.Empty;
    }
    #endregion Session Event Handling
}
