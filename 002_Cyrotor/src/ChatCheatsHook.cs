/*
 * Catches outgoing chat text that starts with a slash and turns three debugging commands into
 * actions. Each command is then dropped, so it is never posted. "/tuto_highlight" and
 * "/tuto_disabler" take comma-separated fields and act on the tutorial window's highlights or on
 * the tutorial GUI disabler service. "/testlockey" shows the localization test window with the
 * given key. Received messages are never touched.
 */
using System;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor.Xml.Serialization;

public class ChatCheatsHook : IChatMessageHook
{
	public ChatCheatsHook()
	{
	}
	ChatMessageHookResult IChatMessageHook.PrePostMessageHook(ChatMessage message)
	{
		// Every test is a prefix match, so any longer text that begins with a command name is
		// handled as that command.
		if (message.Text.StartsWith("/"))
		{
			if (message.Text.StartsWith("/tuto_highlight"))
			{
				string[] array = message.Text.Split(new char[]
				{
					','
				});
				if (array.Length > 1)
				{
					string key = array[1];
					// An absent or empty third field falls back to "Interactive"; for example
					// "/tuto_highlight,Foo,,1" keeps type "Interactive" for key Foo.
					string type = ((array.Length > 2 && !string.IsNullOrEmpty(array[2])) ? array[2] : "Interactive");
					// Activation holds when there are at most three fields or the fourth is
					// exactly "0". In "/tuto_highlight,Foo,,1" the fourth field is "1", so the Foo
					// highlight is removed instead.
					bool activate = array.Length <= 3 || array[3] == "0";
					this.SetHighlight(key, type, activate);
				}
				// The command is dropped even when it has too few fields, so a malformed command
				// is never sent as chat.
				return ChatMessageHookResult.DropMessage;
			}
			if (message.Text.StartsWith("/tuto_disabler"))
			{
				string[] words = message.Text.Split(new char[]
				{
					','
				});
				if (words.Length >= 3)
				{
					// The flag is true only when the third field is exactly "0"; any other value
					// passes false.
					this.SetDisabledGui(words[1], words[2] == "0");
				}
				return ChatMessageHookResult.DropMessage;
			}
			if (message.Text.StartsWith("/testlockey"))
			{
				// The command name and every space are removed, so "/testlockey %Foo Bar" yields
				// the key "%FooBar".
				string locKey = message.Text.Replace("/testlockey", string.Empty).Replace(" ", string.Empty);
				TestLocKeyDebugWindow window = Gui.GuiService.GetWindow<TestLocKeyDebugWindow>(true);
				if (window != null)
				{
					window.LocKey = locKey;
					if (window.Shown)
					{
						// A window that is already shown is hidden first, so ShowWindow always
						// acts on a hidden window that carries the new key.
						Gui.GuiService.HideWindow(window, true);
					}
					Gui.GuiService.ShowWindow(window, false);
				}
				return ChatMessageHookResult.DropMessage;
			}
		}
		return ChatMessageHookResult.Irrelevant;
	}

	ChatMessageHookResult IChatMessageHook.PreReceiveMessageHook(ChatMessage message)
	{
		return ChatMessageHookResult.Irrelevant;
	}

	private void SetHighlight(string key, string type, bool activate)
	{
		if (Gui.GuiServiceAvailable)
		{
			TutorialWindow window = Gui.GuiService.GetWindow<TutorialWindow>(true);
			if (window != null)
			{
				if (activate)
				{
					TutorialGuiElement.Highlight item = new TutorialGuiElement.Highlight
					{
						XmlSerializableHighlightedElementName = key,
						XmlSerializableHighlightType = type
					};
					window.HighlightManager.AddHighlight(item);
				}
				else
				{
					window.HighlightManager.RemoveHighlight(key);
				}
			}
		}
	}

	private void SetDisabledGui(string key, bool disabled)
	{
		ITutorialGuiDisabler tutorialGuiDisabler = Cyrotor.Unity.Framework.Services.GetService<global::ITutorialGuiDisabler>();
		if (tutorialGuiDisabler != null)
		{
			tutorialGuiDisabler.UpdateDisabledKey(key, disabled);
		}
	}
}
