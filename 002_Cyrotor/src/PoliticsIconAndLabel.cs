/*
 * Shows one politics entry as a tinted icon and title, with a tooltip that targets the politics
 * wrapper. Bind must run before any hover, because the hover handlers read Client and GuiPolitics.
 * Hovering reports the politics name to the client object through SendMessage.
 */
using UnityEngine;

public class PoliticsIconAndLabel : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel TitleLabel;

	public AgeTooltip Tooltip;

	public AgeTransform HighlightFrame;

	public AgeControlHoverArea HoverArea;

	public GameObject Client
	{
		get;
		private set;
	}

	public GuiPolitics GuiPolitics
	{
		get;
		private set;
	}

	public void Bind(GuiPolitics guiPolitics, GameObject client)
	{
		this.GuiPolitics = guiPolitics;
		this.Client = client;
		this.Icon.Image = this.GuiPolitics.GetImage(Gui.ImageSize.Small);
		this.Icon.TintColor = this.GuiPolitics.Color;
		this.TitleLabel.Text = this.GuiPolitics.BaseTitle;
		this.TitleLabel.TintColor = this.GuiPolitics.Color;
		this.Tooltip.Class = this.GuiPolitics.TooltipClass;
		this.Tooltip.Content = this.GuiPolitics.Name;
		this.Tooltip.Target = this.GuiPolitics;
		// The hover area calls these handlers by method name on this game object, so renaming
		// OnMouseEnter or OnMouseLeave would silently stop the notifications.
		this.HoverArea.OnMouseEnterMethod = "OnMouseEnter";
		this.HoverArea.OnMouseEnterObject = base.gameObject;
		this.HoverArea.OnMouseLeaveMethod = "OnMouseLeave";
		this.HoverArea.OnMouseLeaveObject = base.gameObject;
	}

	public void Unbind()
	{
		// Releases the data held by the tooltip.
		this.Tooltip.ReleaseData();
	}

	public void Highlight(bool highlight)
	{
		this.HighlightFrame.Visible = highlight;
	}

	private void OnMouseEnter(GameObject obj)
	{
		// Passes only the politics name, so the client tells entries apart by name.
		this.Client.SendMessage("OnPoliticsEnter", this.GuiPolitics.Name);
	}

	private void OnMouseLeave(GameObject obj)
	{
		this.Client.SendMessage("OnPoliticsLeave", this.GuiPolitics.Name);
	}
}
