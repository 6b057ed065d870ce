/*
 * Rewrites outgoing chat messages before they are posted: a missing sender becomes the local user,
 * and leading slash commands are interpreted. "/w name text" becomes a whisper to a matching human
 * lobby member, "/p" marks the message for the party, and "/a" only strips the command word.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

public class ChatRecipientHook : IChatMessageHook
{
	private readonly IChatControllerService chatController;

	public ChatRecipientHook(IChatControllerService chatController)
	{
		this.chatController = chatController;
	}

	/// <summary>
	/// Edits the message in place; returns Error when a whisper has no name or no matching human.
	/// </summary>
	public ChatMessageHookResult PrePostMessageHook(ChatMessage message)
	{
		if (message.From == null)
		{
			message.From = this.chatController.SteamIDUser;
		}
		if (!message.Text.StartsWith("/"))
		{
			return ChatMessageHookResult.Done;
		}
		// Splits on single spaces, so "/w  bob hi" gives an empty name and the lookup fails.
		var strArray = message.Text.Split(new[] { ' ' });
		SteamID steamIDMember = null;
		if (string.CompareOrdinal(strArray[0], "/w") == 0)
		{
			if (strArray.Length < 2)
			{
				return ChatMessageHookResult.Error;
			}

			// The match is case-sensitive, and the last matching slot wins.
			for (var i = 0; i < this.chatController.LobbySlotProvider.Count; i++)
			{
				if (string.CompareOrdinal(this.chatController.LobbySlotProvider[i].Username, strArray[1]) == 0 &&
				    this.chatController.LobbySlotProvider[i].IsHuman)
				{
					steamIDMember = this.chatController.LobbySlotProvider[i].SteamIDMember;
				}
			}

			if (steamIDMember == null)
			{
				this.chatController.PostMessage(new ChatMessage(Gui.Localize("%LobbyUserNotFound", strArray[1]),
					ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal));
				return ChatMessageHookResult.Error;
			}

			message.To = steamIDMember;
			message.Option &= ~ChatMessageOption.FilterRecipient;
			message.Option |= ChatMessageOption.RecipientWhisper;
			// For "/w bob hi there", Text becomes "hi there".
			message.Text = string.Join(" ", strArray, 2, strArray.Length - 2);
		}
		else if (string.CompareOrdinal(strArray[0], "/a") == 0)
		{
			message.Text = string.Join(" ", strArray, 1, strArray.Length - 1);
		}
		else if (string.CompareOrdinal(strArray[0], "/p") == 0)
		{
			message.Option |= ChatMessageOption.RecipientParty;
			message.Text = string.Join(" ", strArray, 1, strArray.Length - 1);
		}
		return ChatMessageHookResult.Done;
	}

	public ChatMessageHookResult PreReceiveMessageHook(ChatMessage message)
	{
		// Incoming messages are never altered here.
		return ChatMessageHookResult.Irrelevant;
	}
}
