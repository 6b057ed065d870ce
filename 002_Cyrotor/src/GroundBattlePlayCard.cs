/*
 * Presents one ground battle strategy as a selectable card. Bind sets the image, title and tooltip
 * from a strategy wrapper, enables the card only when there are no failure flags, and resets the
 * toggle. Toggling forwards "OnTogglePlayCard" with this card to the client through SendMessage.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundBattlePlayCard : GuiBehaviour
{
	public string PlayName { get; private set; }

	public bool IsEnabled { get; private set; }

	public void Bind(GameObject client, GroundBattle groundBattle, string playName, Cyrotor.StaticString[] failureFlags = null)
	{
		this.client = client;
		this.PlayName = playName;
		GuiGroundBattleStrategy guiGroundBattleStrategy = new GuiGroundBattleStrategy(this.PlayName, failureFlags);
		this.PlayImage.Image = guiGroundBattleStrategy.GetImage(Gui.ImageSize.Large);
		this.PlayTitle.Text = guiGroundBattleStrategy.Title;
		// A null or empty failureFlags array means the card can be played; any flag disables it.
		this.IsEnabled = (failureFlags == null || failureFlags.Length == 0);
		base.AgeTransform.Enable = this.IsEnabled;
		this.Tooltip.Class = guiGroundBattleStrategy.TooltipClass;
		this.Tooltip.Content = this.PlayName;
		this.Tooltip.Target = guiGroundBattleStrategy;
		if (this.Toggle != null)
		{
			this.Reset();
		}
	}

	/// <summary>
	/// Requires Toggle to be set; Bind calls this only when it is.
	/// </summary>
	public void Reset()
	{
		this.Toggle.State = false;
		base.AgeTransform.FadeOnDisable = true;
	}

	private void OnToggleCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnTogglePlayCard", this);
		}
	}

	public AgeControlToggle Toggle;

	public AgePrimitiveLabel PlayTitle;

	public AgePrimitiveImage PlayImage;

	public AgeTooltip Tooltip;

	private GameObject client;
}
