/*
 * Wraps a single chat panel. Input, loading, game lifecycle and show/hide calls are all forwarded
 * to that panel, with this window's base lifecycle kept around them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using System.Collections;

public class InGameChatWindow : GuiWindow, IInputHandler
{
	public InGameChatPanel InGameChatPanel;

	public InGameChatWindow()
	{
	}

	/// <summary>
	/// Reports the input as handled only when the chat panel consumes it.
	/// </summary>
	public bool HandleInput(StaticString inputAction)
	{
		if (this.InGameChatPanel.HandleInput(inputAction))
		{
			return true;
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.InGameChatPanel.Load();
	}

	protected override void Unload()
	{
		this.InGameChatPanel.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		this.InGameChatPanel.OnGameCreated();
	}

	protected override void OnGameReleasing()
	{
		this.InGameChatPanel.OnGameReleasing();
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.InGameChatPanel.Show();
	}

	/// <summary>
	/// The panel is hidden only if shown, and before the base hide begins.
	/// </summary>
	protected override void OnBeginHide(bool instant)
	{
		if (this.InGameChatPanel.Shown)
		{
			this.InGameChatPanel.Hide();
		}
		base.OnBeginHide(instant);
	}
}
