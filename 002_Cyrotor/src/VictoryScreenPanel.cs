/*
 * Base for victory screen panels. Bind stores the end-game summary before calling OnBind, and
 * Unbind calls OnUnbind before clearing it, so subclasses can read the summary in both hooks.
 */
using UnityEngine;

public abstract class VictoryScreenPanel : GuiBehaviour
{
	protected EndGameSummary EndGameSummary { get; private set; }

	public void Bind(EndGameSummary endGameSummary, VictoryScreenGuiElement guiElement)
	{
		this.EndGameSummary = endGameSummary;
		this.OnBind(guiElement);
	}

	public void Unbind()
	{
		this.OnUnbind();
		this.EndGameSummary = null;
	}

	public void Show()
	{
		this.AgeTransform.Visible = true;
	}

	public void Hide()
	{
		this.AgeTransform.Visible = false;
	}

	public virtual void OnLoad()
	{
	}

	public virtual void OnUnload()
	{
	}

	protected virtual void OnBind(VictoryScreenGuiElement guiElement)
	{
	}

	protected virtual void OnUnbind()
	{
	}
}
